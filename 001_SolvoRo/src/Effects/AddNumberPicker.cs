/*
 * Attached bindable properties let XAML turn any view into a number picker and hold its range,
 * step, title and value. Only On has a change callback, so toggling On is the single trigger: it
 * adds or removes one AddNumberPickerEffect on the view. The effect is a routing effect, so its
 * platform side is found by its registered name. Min, Max, Step, Number and Title are only stored
 * here; nothing in this file checks or clamps them.
 */
using System.Linq;
using Xamarin.Forms;

namespace SolvoRo.Effects
{
    /// <summary>
    /// Attached properties that turn a view into a number picker: tapping it lets the user pick Number between Min and Max by Step.
    /// </summary>
    public static class AddNumberPicker
    {
        /// <summary>
        /// The default false means a view gets no effect until On is set to true.
        /// </summary>
        public static readonly BindableProperty OnProperty = BindableProperty.CreateAttached("On", typeof(bool), typeof(AddNumberPicker), false, propertyChanged: OnChanged);
        public static readonly BindableProperty MinProperty = BindableProperty.CreateAttached("Min", typeof(float), typeof(AddNumberPicker), 0f);
        /// <summary>
        /// Max defaults to 0 like Min, so a view that sets only On has the range 0..0.
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.CreateAttached("Max", typeof(float), typeof(AddNumberPicker), 0f);
        public static readonly BindableProperty StepProperty = BindableProperty.CreateAttached("Step", typeof(float), typeof(AddNumberPicker), 1f);
        /// <summary>
        /// Number binds TwoWay by default, so a value set on the view flows back to its bound
        /// source without Mode being given in XAML.
        /// </summary>
        public static readonly BindableProperty NumberProperty = BindableProperty.CreateAttached("Number", typeof(float), typeof(AddNumberPicker), 0f, BindingMode.TwoWay);
        public static readonly BindableProperty TitleProperty = BindableProperty.CreateAttached("Title", typeof(string), typeof(AddNumberPicker), null);

        public static bool GetOn(BindableObject view) => (bool)view.GetValue(OnProperty);
        public static void SetOn(BindableObject view, bool value) => view.SetValue(OnProperty, value);
        public static float GetMin(BindableObject view) => (float)view.GetValue(MinProperty);
        public static void SetMin(BindableObject view, float value) => view.SetValue(MinProperty, value);
        public static float GetMax(BindableObject view) => (float)view.GetValue(MaxProperty);
        public static void SetMax(BindableObject view, float value) => view.SetValue(MaxProperty, value);
        public static float GetStep(BindableObject view) => (float)view.GetValue(StepProperty);
        public static void SetStep(BindableObject view, float value) => view.SetValue(StepProperty, value);
        public static float GetNumber(BindableObject view) => (float)view.GetValue(NumberProperty);
        public static void SetNumber(BindableObject view, float value) => view.SetValue(NumberProperty, value);
        public static string GetTitle(BindableObject view) => (string)view.GetValue(TitleProperty);
        public static void SetTitle(BindableObject view, string value) => view.SetValue(TitleProperty, value);

        /// <summary>
        /// Bindables that are not Views are ignored. Looking for an existing effect first keeps at
        /// most one on the view: setting true twice adds nothing the second time, and setting false
        /// with no effect present does nothing.
        /// </summary>
        static void OnChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;
            var effect = view.Effects.FirstOrDefault(e => e is AddNumberPickerEffect);
            if ((bool)newValue && effect == null)
                view.Effects.Add(new AddNumberPickerEffect());
            else if (!(bool)newValue && effect != null)
                view.Effects.Remove(effect);
        }
    }

    /// <summary>
    /// Routes to the platform effect exported as "SolvoRo.AddNumberPickerEffect".
    /// </summary>
    public class AddNumberPickerEffect : RoutingEffect
    {
        /// <summary>
        /// The name must match the group and effect name exported by the platform project, or the
        /// effect has no platform side.
        /// </summary>
        public AddNumberPickerEffect() : base("SolvoRo.AddNumberPickerEffect")
        {
        }
    }
}
