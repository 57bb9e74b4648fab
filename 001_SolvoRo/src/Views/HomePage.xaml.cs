using Acr.UserDialogs;
using SolvoRo.Communication;
using SolvoRo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HomePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When the page is about to show
        /// </summary>
        protected override void OnAppearing()
        {
            // Cleared on every return to this page. ProgramPage sets it back to true in its
            // OnAppearing.
            App.WasOnProgrammingPage = false;

            base.OnAppearing();
        }

        #region Event handlers

        /// <summary>
        /// When the change SSID button is tapped
        /// </summary>
        void ChangeSSIDTapped(object sender, EventArgs e)
        {
            // The flag is raised before the system Wi-Fi settings open. This page never clears it.
            App.IsProgramming = true;
            DependencyService.Get<IWifiSettingsOpener>().OpenWifiSettings();
        }

        /// <summary>
        /// When the program button is tapped
        /// </summary>
        private async void ProgramTapped(object sender, EventArgs e)
        {
            // INFO: Allow the possibility for the CID to forcefully use the Program menu
            if (User.Instance.CID != 525699 && User.Instance.CID != 571949 && Device.Instance.HasFirmwareUpdates && !Device.Instance.FirmwareUpdateIsBeta)
            {
                // Reached only when a non-beta firmware update is pending and the user's CID is
                // not one of the two listed above. Pending beta updates never block programming,
                // and those two CID values always bypass the check.
                await UserDialogs.Instance.AlertAsync("Please update the device before programming", "Warning");
            }
            else
            {
                // Runs when the update check above does not apply.
                await Navigation.PushAsync(new ProgramTabPage());
            }
        }

        /// <summary>
        /// When the matrix button is tapped
        /// </summary>
        private async void MatrixTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new MatrixPage());
        }

        /// <summary>
        /// When the realtime button is tapped
        /// </summary>
        private async void RealtimeTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new RealtimePage());
        }

        /// <summary>
        /// When the graphs button is tapped
        /// </summary>
        private async void GraphsTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GraphsPage());
        }

        /// <summary>
        /// When the parameters button is tapped
        /// </summary>
        private async void ParametersTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ParametersPage());
        }

        /// <summary>
        /// When the share button is tapped
        /// </summary>
        private async void ShareTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SharePage());
        }

        /// <summary>
        /// When the device info button is tapped
        /// </summary>
        private async void DeviceInfoTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new DeviceInfoPage());
        }

        /// <summary>
        /// When the report button is tapped
        /// </summary>
        private async void ReportTapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ReportPage());
        }

        #endregion
    }
}
