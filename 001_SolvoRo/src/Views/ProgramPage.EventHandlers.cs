/*
 * Ties the programming page's appearance to app-wide flags, a Wi-Fi refresh and the screen lock,
 * which is turned off while the page is shown and back on when it leaves, and clears list
 * selections and the stored password on user input.
 */
using System;
using SolvoRo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SolvoRo.Views
{
    public partial class ProgramPage : ContentPage
    {
        ProgramViewModel viewModel;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // WasOnProgrammingPage is only ever set here, so it stays true after leaving;
            // OnDisappearing resets only IsOnProgrammingPage.
            App.WasOnProgrammingPage = true;
            App.IsOnProgrammingPage = true;

            // With no view model yet, the SSID and network list refresh is skipped.
            if (viewModel != null)
            {
                viewModel.UpdateSSID();
                viewModel.LoadWifiNetworksCommand.Execute(null);
            }

            IDeviceScreenLock deviceOption = DependencyService.Get<IDeviceScreenLock>();
            if (deviceOption != null)
            {
                deviceOption.DisableScreenLock();
            }
            try
            {
                // The request is not awaited, so the page does not wait for the user's answer.
                Permissions.RequestAsync<Permissions.Camera>().ConfigureAwait(false);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.IsOnProgrammingPage = false;

            IDeviceScreenLock deviceOption = DependencyService.Get<IDeviceScreenLock>();
            if (deviceOption != null)
            {
                deviceOption.EnableScreenLock();
            }
        }

        void RoleTapped(object sender, ItemTappedEventArgs e)
        {
            ListView listView = (ListView)sender;
            if (e == null)
            {
                return;
            }

            // Clears the highlight left by the tap.
            listView.SelectedItem = null;
        }

        void WifiItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (sender is ListView listView)
            {
                listView.SelectedItem = null;
            }
        }

        void NetworkTextChanged(object sender, TextChangedEventArgs e)
        {
            if (viewModel != null)
            {
                // Any edit to the network name empties the stored password.
                viewModel.ConnectedPassword = "";
            }
        }
    }
}
