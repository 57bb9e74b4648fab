/*
 * Code-behind for a page whose list comes from a ParametersViewModel. On Android it hides the back
 * button and clears the toolbar, loads items when the page appears with an empty list, queues a
 * device-type update as the page disappears, and clears the selection after each tap.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SolvoRo.Controls;
using SolvoRo.Models;
using SolvoRo.ViewModels;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParametersPage : ContentPage
    {
        public ParametersPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // Disabling back button for Android
                NavigationPage.SetHasBackButton(this, false);
                // Comes after InitializeComponent so that toolbar items declared in XAML are
                // removed too.
                ToolbarItems.Clear(); 
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var viewModel = BindingContext as ParametersViewModel;
            // The empty-list check stops a reload each time the page reappears; any other
            // BindingContext type skips loading.
            if (viewModel != null && viewModel.Items.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);                
            }
        }

        protected override void OnDisappearing()
        {
            // The update is queued rather than awaited, so OnDisappearing returns before it
            // finishes.
            Device.BeginInvokeOnMainThread(async () => { await App.Instance.UpdateDeviceType(); });

            base.OnDisappearing();
        }

        void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e == null)
                return; // has been set to null, do not 'process' tapped event

            var listView = (ListView)sender;
            // Clearing the selection stops the tapped row from staying highlighted.
            listView.SelectedItem = null;            
        }
    }
}
