/*
 * Lets the user pick a wifi network for the connected device and send the SSID and password to it,
 * or disconnect it from its current access point. The SSID and password fields start from the
 * device's stored external network and are refreshed from it after each connect or disconnect.
 * Network scanning runs only while the device reports no network connection. The enabled state of
 * each command is re-evaluated when the SSID or the connection changes.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Acr.UserDialogs.UserDialogs;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    public class PreregisterViewModel : BaseViewModel
    {
        private ObservableCollection<AccessPoint> items = new ObservableCollection<AccessPoint>();
        public Command LoadWifiNetworksCommand { get; set; }
        public WifiNetworkDataStore DataStore { get; } = new WifiNetworkDataStore();
        /// <summary>
        /// The setter re-evaluates LoadWifiNetworksCommand, so that command must exist before
        /// IsBusy is first set.
        /// </summary>
        public bool IsBusy { get => isBusy; set { SetProperty(ref isBusy, value); LoadWifiNetworksCommand.ChangeCanExecute(); } }
        public ObservableCollection<AccessPoint> Items { get => items; set => SetProperty(ref items, value); }
        public Command SelectNetworkCommand { get; set; }
        public Command SendWifiCommand { get; set; }
        public Command ChangeNetworkCommand { get; set; }

        private bool isBusy;
        private string connectedSsid = "";
        public string ConnectedSsid
        {
            get => connectedSsid;
            // The setter re-evaluates SendWifiCommand, so the constructor must create the commands
            // before it assigns ConnectedSsid.
            set { SetProperty(ref connectedSsid, value); SendWifiCommand.ChangeCanExecute(); }
        }
        private string connectedPassword = "";
        public string ConnectedPassword { get => connectedPassword; set => SetProperty(ref connectedPassword, value); }

        public PreregisterViewModel()
        {
            // Prepare commands
            LoadWifiNetworksCommand = new Command(async () => await ExecuteLoadWifiNetworksCommand());
            SelectNetworkCommand = new Command<AccessPoint>(ExecuteSelectNetwork);
            // Sending is enabled only for a non-blank SSID that differs, ignoring case, from the
            // network the device already uses. Changing network is enabled only when the device
            // has an external SSID.
            SendWifiCommand = new Command(async () => await ExecuteSendWifiCommand(), () => !string.IsNullOrWhiteSpace(ConnectedSsid) && !ConnectedSsid.Equals(Device.Instance.DeviceInfos.ExternalSSID, StringComparison.InvariantCultureIgnoreCase));
            ChangeNetworkCommand = new Command(async () => await ExecuteChangeNetworkCommand(), () => !string.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.ExternalSSID));

            // Set the pre-filled fields
            ConnectedSsid = Device.Instance.DeviceInfos.ExternalSSID;
            ConnectedPassword = Device.Instance.DeviceInfos.ExternalPassword;
        }

        private async Task ExecuteChangeNetworkCommand()
        {
            if (!await Acr.UserDialogs.UserDialogs.Instance.ConfirmAsync("Disconnect from the access point?", null, "Yes", "No")) return;
            // Reloads the list only if disconnecting succeeded. The fields are refreshed from
            // device info either way, so a failed disconnect leaves the current network shown.
            if (await Device.DisconnectFromWifi("Disconnecting...", true)) LoadWifiNetworksCommand.Execute(null);
            ChangeNetworkCommand.ChangeCanExecute();
            ConnectedSsid = Device.Instance.DeviceInfos.ExternalSSID;
            ConnectedPassword = Device.Instance.DeviceInfos.ExternalPassword;
        }

        private async Task ExecuteSendWifiCommand()
        {
            // Check if device is programmed first
            if (Device.Instance.DeviceInfos.CID == 0) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Please program the device before connecting to the router"); return; }

            // Check data
            ConnectedSsid = ConnectedSsid.Trim();
            // Trimming comes first, so an SSID made only of spaces is rejected here.
            if (string.IsNullOrWhiteSpace(ConnectedSsid)) { await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Provide a network name (SSID) either selecting one from the list below or type manually", "Error"); return; }

            // Connect the WiFi
            var result = await Device.ConnectToWifi(ConnectedSsid, connectedPassword);
            // On success, ConnectedSsid takes the device's new external SSID, which disables
            // SendWifiCommand until a different network is chosen, and the scan list is cleared.
            if (result)
            {
                ConnectedSsid = Device.Instance.DeviceInfos.ExternalSSID;
                SendWifiCommand.ChangeCanExecute();
                ChangeNetworkCommand.ChangeCanExecute();
                OnPropertyChanged("IsConnectedToNetwork");
                OnPropertyChanged("IsNotConnectedToNetwork");
                Items.Clear();
            }
        }

        /// <summary>
        /// Picking a network clears the password, so the previous network's password is not sent
        /// with the new SSID.
        /// </summary>
        private void ExecuteSelectNetwork(AccessPoint ap)
        {
            ConnectedSsid = ap.SSID;
            ConnectedPassword = "";
        }

        async Task ExecuteLoadWifiNetworksCommand()
        {
            if (IsBusy) return;

            IsBusy = true;

            // The half-second pause comes after IsBusy is set, so repeated taps during the pause
            // are ignored.
            await Task.Delay(500);

            try
            {
                Items.Clear();
                // When the device is already connected to a network, no scan runs and the list
                // stays empty.
                if (!Device.Instance.DeviceInfos.IsConnectedToNetwork) Items = await DataStore.GetItemsAsync();
            }
            catch (Exception)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Unable to read wifi networks", "Error");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
