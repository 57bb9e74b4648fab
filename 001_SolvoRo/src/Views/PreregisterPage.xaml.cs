/*
 * Code-behind that binds the page to a PreregisterViewModel and has it load Wi-Fi networks each
 * time the page appears. It clears list selections after a tap, and clears the stored password
 * when the network name no longer matches the device's external SSID.
 */
using SolvoRo.ViewModels;
using Xamarin.Forms;

namespace SolvoRo.Views
{
    public partial class PreregisterPage : ContentPage
    {
        private PreregisterViewModel _viewModel = null;

        public PreregisterPage()
        {
            InitializeComponent();

            // The same instance serves as binding context and as the target of OnAppearing and the
            // handlers.
            BindingContext = _viewModel = new PreregisterViewModel();

            //If android remove back button
            if(Device.RuntimePlatform == Device.Android)
            {
                NavigationPage.SetHasBackButton(this, false);
                ToolbarItems.Clear();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (_viewModel != null)
            {
                // This runs on every appearance, so the list reloads when the user returns to the
                // page.
                _viewModel.LoadWifiNetworksCommand.Execute(null);
            }
        }

        void WifiItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var listView = sender as ListView;
            // Resetting the selection keeps no row highlighted.
            if (listView != null) listView.SelectedItem = null;
        }

        private void NetworkTextChanged(object sender, TextChangedEventArgs e)
        {
            if (_viewModel != null)
            {
                // The password is also cleared when no external SSID is stored; typing one extra
                // character after a stored SSID clears it too.
                if (string.IsNullOrWhiteSpace(Communication.Device.Instance.DeviceInfos.ExternalSSID) || e.NewTextValue != Communication.Device.Instance.DeviceInfos.ExternalSSID)
                {
                    _viewModel.ConnectedPassword = "";
                }
            }
        }
    }
}
