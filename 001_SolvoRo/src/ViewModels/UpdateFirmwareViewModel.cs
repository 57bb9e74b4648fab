/*
 * Drives the firmware update screen. It finds newer firmware for each board on the connected
 * device, clears the device's stored firmware files, uploads the new ones and then triggers the
 * update, reporting each phase through Message, Progress and ProgressColor. The steps run in that
 * order, and any failure shows an alert, raises PopBack and stops. IsUpdating blocks a second run
 * while one is active, and App.IsUpdatingFirmware stays set for the whole run until the finally
 * block clears it. The beta flag given to the constructor is forwarded to the firmware search.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Xamarin.Forms;

using SolvoRo.Models;
using SolvoRo.Services;
using SolvoRo.Communication;

using Acr.UserDialogs;

using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels {
    public class UpdateFirmwareViewModel : BaseViewModel {
        private static readonly int WriteFileTimeout;

        /// <summary>
        /// Raised on every way the run ends, whether it succeeds or fails, so the page can navigate
        /// back.
        /// </summary>
        public delegate void PopBackEvent();
        public event PopBackEvent PopBack;

        private string message;
        private double progress;
        private Color progressColor;

        public bool IsUpdating { get; protected set; }

        public ICommand UpdateFirmwareCommand { get; private set; }

        public string Message {
            get {
                return message;
            }

            set {
                SetProperty(ref message, value);
            }
        }

        public double Progress {
            get {
                return progress;
            }

            set {
                SetProperty(ref progress, value);
            }
        }

        public Color ProgressColor {
            get {
                return progressColor;
            }

            set {
                SetProperty(ref progressColor, value);
            }
        }

        /// <summary>
        /// Forwarded unchanged to Device.FindNewFirmwareEntry.
        /// </summary>
        private bool BetaEnabled { get; set;}


        public UpdateFirmwareViewModel(bool betaEnabled) {
            BetaEnabled = betaEnabled;

            UpdateFirmwareCommand = new Command(async () => await ExecuteUpdateFirmwareCommand());
        }

        /// <summary>
        /// Receives the overall fraction computed in the upload loop, not the per-file fraction.
        /// </summary>
        private void WriteFileProgress(double p) {
            Progress = p;
        }

        async Task ExecuteUpdateFirmwareCommand() {
            // A new command call is ignored while a run is active; the finally block resets the
            // flag.
            if (IsUpdating) {
                return;
            }

            App.IsUpdatingFirmware = true;

            try {
                IsUpdating = true;

                // update progress bar color
                ProgressColor = Color.FromHex("#0072CE");

                // create a list of files to send
                List<(string filename, byte[] bytes)> filesToSend = new List<(string filename, byte[] bytes)>();
                
                // retrieve the new firmware entries
                Message = "Searching firmwares...";
                Progress = 0;

                // With no firmware list loaded, the search is skipped and the run ends with the
                // no-firmware alert.
                if (CloudDataStore.Instance.Firmwares != null) {
                    // search for suitable firmware entry
                    int dealerId = Device.Instance.DeviceInfos.CID;

                    foreach (BoardInfos board in Device.Instance.Boards) {
                        // Each board is searched by its id and current version, with the device's
                        // CID as the dealer id; a board without a match adds nothing.
                        Firmware searchResult = Device.FindNewFirmwareEntry(board.Id, board.FirmwareVersion, dealerId, BetaEnabled);

                        if (searchResult != null) {
                            // An entry without content is reported and skipped, named by its file
                            // name or, failing that, by its board id.
                            if (searchResult.FileContent == null) {
                                string name = searchResult.FileName != null ? searchResult.FileName : string.Format("board {0}", board.Id);

                                await UserDialogs.Instance.AlertAsync($"Found {name} without content", null);
                            } else {
                                // Decoded from Base64 here; invalid content throws and lands in
                                // the general catch.
                                filesToSend.Add((searchResult.FileName, Convert.FromBase64String(searchResult.FileContent)));
                            }
                        }
                    }
                }

                await Task.Delay(500);
                Progress = 1;

                if (filesToSend.Count == 0) {
                    // no new firmwares were found
                    await UserDialogs.Instance.AlertAsync("No suitable firmwares were found");

                    PopBack?.Invoke();

                    App.IsUpdatingFirmware = false;

                    return;
                }

                // clear existing files
                Message = "Clearing existing files...";
                Progress = 0;

                // Existing files are removed before any upload, and if this fails nothing new is
                // sent.
                bool sent = await Device.DeleteFirmwares();

                Progress = 1;
                await Task.Delay(500);

                if (!sent) {
                    await UserDialogs.Instance.AlertAsync("Error updating firmware");

                    PopBack?.Invoke();

                    App.IsUpdatingFirmware = false;

                    return;
                }

                // send the new firmware files
                Progress = 0;

                // Each file gets an equal share of the bar. With 4 files the step is 0.25, and
                // while the third file reports p = 0.4 the bar shows 0.5 + 0.4 × 0.25 = 0.6.
                double step = 1.0 / filesToSend.Count;
                double sentProgress = 0;

                foreach ((string filename, byte[] bytes) in filesToSend) {
                    Message = $"Sending {filename}...";

                    sent = await Device.WriteFile(bytes, filename, false, true, p => WriteFileProgress(sentProgress + p * step), WriteFileTimeout);

                    // Moves the bar to the end of this file's share and advances the base for the
                    // next file.
                    Progress = sentProgress += step;
                    await Task.Delay(500);

                    if (!sent) {
                        await UserDialogs.Instance.AlertAsync($"Error sending {filename}");

                        PopBack?.Invoke();

                        App.IsUpdatingFirmware = false;

                        return;
                    }
                }

                // OTA update
                Message = "Updating firmware...";
                Progress = 0;

                // Reached only after every file was written.
                sent = await Device.UpdateFirmware();

                Progress = 1;
                await Task.Delay(1500);

                if (!sent) {
                    await UserDialogs.Instance.AlertAsync("Error updating firmware");

                    PopBack?.Invoke();

                    App.IsUpdatingFirmware = false;

                    return;
                }

                // Firmware updated !
                ProgressColor = Color.Green;

                // device reboot, force wi-fi AP selection
                await UserDialogs.Instance.AlertAsync("The device is being rebooted.\nYou are now addressed to the wi-fi settings page for access point selection");

                // The Wi-Fi opener depends on the platform; without a registered service the page
                // just pops back.
                IWifiSettingsOpener service = DependencyService.Get<IWifiSettingsOpener>();
                if (service != null) {
                    service.OpenWifiSettings();
                }

                // pop back page
                PopBack?.Invoke();
            } catch (Exception e) {
                // unexpected error
                await UserDialogs.Instance.AlertAsync("Please try again.", title: "Warning");

                // Any exception shows a generic warning and pops back, and the finally block still
                // resets both flags.
                PopBack?.Invoke();

                return;
            } finally {
                IsUpdating = false;

                App.IsUpdatingFirmware = false;
            }
        }
    }
}
