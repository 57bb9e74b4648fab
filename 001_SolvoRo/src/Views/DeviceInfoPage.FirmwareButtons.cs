/*
 * Handles two firmware buttons on the device page: each asks for confirmation, then pushes an
 * UpdateFirmwarePage, passing false to reinstall the previous release and true to update.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SolvoRo.Models;
using Microcharts;
using SkiaSharp;
using Acr.UserDialogs;

namespace SolvoRo.Views
{
    public partial class DeviceInfoPage : ContentPage
    {
        async void ResetBetaClicked(object sender, EventArgs args)
        {
            // Declining returns early, leaving the navigation stack unchanged.
            if (!await UserDialogs.Instance.ConfirmAsync("Do you want to install the previous firmware release?"))
                return;

            await Navigation.PushAsync(new UpdateFirmwarePage(false));
        }

        async void UpdateClicked(object sender, EventArgs args)
        {
            
            // Same confirm-then-navigate pattern as above.
            if (!await UserDialogs.Instance.ConfirmAsync("Do you want to update Flex firmware?"))
                return;

            await Navigation.PushAsync(new UpdateFirmwarePage(true));
        }

    }
}
