/*
 * Loads a compiled-XAML page, then on Android alone hides the navigation back button and removes
 * every toolbar item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SharePage : ContentPage
    {
        public SharePage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == "Android")
            {
                NavigationPage.SetHasBackButton(this, false);
                // This runs after InitializeComponent, so any toolbar items declared in the XAML
                // are removed too.
                ToolbarItems.Clear();
            }
        }
    }
}
