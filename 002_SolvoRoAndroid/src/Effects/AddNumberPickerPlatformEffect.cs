/*
 * Lays out the picker's choices as a fixed array of values from Min to Max in Step increments,
 * each rounded to the decimal places of Step, and shows them through the index range of an Android
 * NumberPicker. The starting index is the value nearest the current Number, and OK maps the chosen
 * index back to its value and writes it through AddNumberPicker.SetNumber.
 */
using System;
using System.Globalization;
using System.Linq;

using Android.App;
using Android.Widget;
using SolvoRo.Droid;
using SolvoRo.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("SolvoRo")]
[assembly: ExportEffect(typeof(AddNumberPickerPlatformEffect), "AddNumberPickerEffect")]
namespace SolvoRo.Droid
{
    /* tapping the view opens a number picker from Min to Max by Step titled Title; OK writes the pick to Number */
    public class AddNumberPickerPlatformEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            Control.Click += OnClick;
        }

        protected override void OnDetached()
        {
            Control.Click -= OnClick;
        }

        private void OnClick(object sender, EventArgs e)
        {
            float min = AddNumberPicker.GetMin(Element), max = AddNumberPicker.GetMax(Element), step = AddNumberPicker.GetStep(Element);
            // A zero or negative step is replaced by 1, which keeps the division below finite and
            // the value count positive.
            if (step <= 0)
                step = 1;
            string stepText = step.ToString(CultureInfo.InvariantCulture);
            // Decimals are counted from the invariant text of the step: 0.5 gives "0.5", length 3
            // minus index 1 minus 1, so 1 decimal; a step of 2 gives 0.
            int decimals = stepText.Contains(".") ? stepText.Length - stepText.IndexOf('.') - 1 : 0;
            // Example: min 2, max 10, step 0.5 gives (10 - 2) / 0.5 = 16, plus 1, so 17 values;
            // when max is below min the Math.Max keeps a single value.
            int count = Math.Max(1, (int)Math.Round((max - min) / step) + 1);
            // Rounding each min + i * step to the step's decimals removes float drift, so 0.1 * 3
            // yields 0.3 and not 0.30000001.
            float[] values = Enumerable.Range(0, count).Select(i => (float)Math.Round(min + i * step, decimals)).ToArray();
            float number = AddNumberPicker.GetNumber(Element);

            // The picker works on indices 0 to count - 1; the initial index is that of the value
            // closest to Number, and on a tie OrderBy keeps the lower one, e.g. 3.25 with 3.0 and
            // 3.5 starts at 3.0.
            var picker = new NumberPicker(Control.Context)
            {
                MinValue = 0,
                MaxValue = count - 1,
                Value = Array.IndexOf(values, values.OrderBy(v => Math.Abs(v - number)).First()),
                WrapSelectorWheel = false
            };
            // Labels use a fixed number of decimals, so a step of 0.5 shows 2.0, 2.5, 3.0.
            picker.SetDisplayedValues(values.Select(v => v.ToString("F" + decimals, CultureInfo.InvariantCulture)).ToArray());

            // Cancel only closes the dialog and leaves Number unchanged.
            new AlertDialog.Builder(Control.Context)
                .SetTitle(AddNumberPicker.GetTitle(Element))
                .SetView(picker)
                .SetPositiveButton("OK", (s, args) => AddNumberPicker.SetNumber(Element, values[picker.Value]))
                .SetNegativeButton("Cancel", (s, args) => { })
                .Create()
                .Show();
        }
    }
}
