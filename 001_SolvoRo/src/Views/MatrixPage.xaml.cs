/*
 * Defines a tabbed page built from its XAML, which on Android drops the navigation back button and
 * all toolbar items once loaded.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolvoRo.Services;
using Acr.UserDialogs;
using System.Threading;
using System.Timers;
using Newtonsoft.Json.Linq;
using SolvoRo.Views;
using Timer = System.Timers.Timer;
using SolvoRo.Models;
using Xamarin.Essentials;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatrixPage : TabbedPage
    {
        public MatrixPage()
        {
            // Must run first, so that any toolbar items declared in the XAML already exist when
            // they are cleared below.
            InitializeComponent();
            //hide the back button and clear toolbarItems only if the platform is Android
            if (Device.RuntimePlatform == Device.Android)
            {
                Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
                this.ToolbarItems.Clear();

            }

        }
    }
}
