/*
 * Page that runs a firmware update as soon as it appears and stops the user from leaving while the
 * update is in progress. The view model signals completion through PopBack, which pops the page on
 * the main thread. The screen lock is turned off while the page is visible and turned back on when
 * it disappears.
 */
using System;
using SolvoRo.Communication;
using SolvoRo.Services;
using SolvoRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace SolvoRo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UpdateFirmwarePage : ContentPage
	{
        private UpdateFirmwareViewModel viewModel;

		public UpdateFirmwarePage (bool betaEnabled)
        {
			InitializeComponent ();
            BindingContext = viewModel = new UpdateFirmwareViewModel(betaEnabled);
            // PopBack may be raised from a background thread, so navigation is marshalled onto the
            // main thread.
            viewModel.PopBack += () =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            };

            NavigationPage.SetHasBackButton(this, false);

            if (Device.RuntimePlatform == Device.Android)
                ToolbarItems.Clear();
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the page cannot be popped while
        /// IsUpdating is set.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (viewModel != null && viewModel.IsUpdating)
                return true;

            return base.OnBackButtonPressed();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var deviceScreen = DependencyService.Get<IDeviceScreenLock>();
            if (deviceScreen != null)
                deviceScreen.DisableScreenLock();

            // This runs every time the page appears, not just the first time, so coming back to
            // this page starts the update command again.
            if (viewModel != null)
                viewModel.UpdateFirmwareCommand.Execute(null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var deviceScreen = DependencyService.Get<IDeviceScreenLock>();
            if (deviceScreen != null)
                deviceScreen.EnableScreenLock();
        }
    }
}
