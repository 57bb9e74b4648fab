/*
 * Tabbed page that loads its XAML layout, then on Android only hides the navigation back button
 * and clears its toolbar items.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTabPage : TabbedPage
    {
        public ProgramTabPage()
        {
            InitializeComponent();
            if (Device.RuntimePlatform.Equals(Device.Android))
            {
                NavigationPage.SetHasBackButton(this, false);
                // This runs after InitializeComponent, so it also removes any toolbar items the
                // XAML declared.
                ToolbarItems.Clear();
            }
        }
    }
}
