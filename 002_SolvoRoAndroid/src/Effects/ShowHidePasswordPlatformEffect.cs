/*
 * Adds a check box to the Android container of a password entry that switches its text between
 * hidden and visible.
 */
using Android.Text;
using Android.Widget;
using SolvoRo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(ShowHidePasswordPlatformEffect), "ShowHidePasswordEffect")]
namespace SolvoRo.Droid
{
    /* adds a "Show password" check box beside the entry that shows or hides its text */
    public class ShowHidePasswordPlatformEffect : PlatformEffect
    {
        private CheckBox showPassword;

        protected override void OnAttached()
        {
            // The cast requires the native control to be an EditText.
            var editText = (EditText)Control;
            showPassword = new CheckBox(Control.Context) { Text = "Show password" };
            // Unchecked sets the password input type, checked the visible-password type; both keep
            // the text class.
            showPassword.CheckedChange += (sender, e) =>
                editText.InputType = InputTypes.ClassText | (e.IsChecked ? InputTypes.TextVariationVisiblePassword : InputTypes.TextVariationPassword);
            Container.AddView(showPassword);
        }

        protected override void OnDetached()
        {
            // The field keeps the check box so it can be removed from the same container.
            Container.RemoveView(showPassword);
        }
    }
}
