/*
 * Backs a device information page: its read-only properties are recomputed on every get from the
 * shared Device.Instance (model, serial, description, boards, firmware update and beta state), and
 * ResetCommand runs a reset sequence. The reset asks for confirmation, clears seven display
 * parameters by writing blank values, sets the dealer ID, requests a reboot, then either opens
 * WiFi settings or waits and re-runs the app's startup checks. The writes run strictly in order
 * and stop at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using Xamarin.Forms;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    public class DeviceInfoViewModel : BaseViewModel
    {
        #region ctor

        public DeviceInfoViewModel()
        {
            // The async lambda lets the Command start the reset without its caller awaiting
            // completion.
            ResetCommand = new Command(async () => await ExecuteResetCommand());

        }

        #endregion

        #region Commands

        async Task ExecuteResetCommand()
        {
            // ask user confirmation
            var userAnswer = await UserDialogs.Instance.ConfirmAsync("Do you want to confirm the following actions?\n\nSet ID = Stock\nDelete AP SSID and Password\nDelete Thermostat Password\nDelete Web Registration");
            // Declining the dialog returns before any device write, so nothing is changed.
            if (!userAnswer)
            {
                return;
            }

            UserDialogs.Instance.ShowLoading("Resetting Flex");

            await Task.Delay(100);

            // Blank value to clear the setting.
            if (!await Device.SetDisplayParameter("RCN", ""))
            {
                // Every failure branch follows the same pattern: hide the loading overlay, pause
                // 100 ms, then show an alert whose code gives the failed step (0x0001 for RCN up
                // to 0x0008 for DID). Parameters already written are not restored.
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0001", "Warning");
                return;
            }
            if (!await Device.SetDisplayParameter("RAD", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0002", "Warning");
                return;
            }
            if (!await Device.SetDisplayParameter("REM", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0003", "Warning");
                return;
            }
            // Thermostat Password
            if (!await Device.SetDisplayParameter("RCI", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0004", "Warning");
                return;
            }
            // WiFi AP SSID
            if (!await Device.SetDisplayParameter("WES", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0005", "Warning");
                return;
            }
            // WiFi AP Password
            if (!await Device.SetDisplayParameter("WEP", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0006", "Warning");
                return;
            }
            // Web credentials
            if (!await Device.SetDisplayParameter("DSC", ""))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0007", "Warning");
                return;
            }

            // Stock DealerId is always 0!
            var dealerId = 0;

            // dealerId stays 0 when Dealers is null or when no dealer is named "STOCK", compared
            // case-insensitively. The first match wins if several share that name.
            if (CloudDataStore.Instance.Dealers != null)
            {
                var d = CloudDataStore.Instance.Dealers.FirstOrDefault(x => x.Name.Equals("STOCK", StringComparison.InvariantCultureIgnoreCase));

                if (d != null)
                {
                    dealerId = d.Id;
                }
            }

            // Set the dealer ID to stock
            if (!await Device.SetDisplayParameter("DID", dealerId))
            {
                // DID is written last, after all the blanking writes have succeeded, and it takes
                // an int rather than a string.
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync("Parameter set error\nError code: 0x0008", "Warning");
                return;
            }

            // Finished, now reboot.
            UserDialogs.Instance.HideLoading();
            await Task.Delay(100);

            // The result of RequestReboot is not checked, so the follow-up prompt appears either
            // way.
            await Device.RequestReboot(false);

            // Ask the user to connect to the next device
            if (await UserDialogs.Instance.ConfirmAsync("Current device is being rebooted.\nConnect to next device", "Information", "Ok", "No"))
            {
                // Open WiFi Settings.
                var wifiSettingsOpener = DependencyService.Get<IWifiSettingsOpener>();
                // DependencyService.Get returns null when no platform implementation is
                // registered, and in that case nothing is opened.
                if (wifiSettingsOpener != null)
                {
                    wifiSettingsOpener.OpenWifiSettings();
                }
            }
            else
            {
                // wait until the device is started up again.
                var secondsToWait = 25;
                // With secondsToWait = 25, maxWaitCycles = 25 / 5 = 5. The loop shows 25, 20, 15,
                // 10 and 5 seconds remaining and waits 5 × 1000 ms each time, about 25 s in total.
                var maxWaitCycles = secondsToWait / 5;

                for (int waitCycles = 0; waitCycles < maxWaitCycles; waitCycles++)
                {
                    UserDialogs.Instance.ShowLoading(string.Format("Waiting after reboot...\n{0} seconds remaining", secondsToWait - (5 * waitCycles)));
                    // The per-cycle delay is maxWaitCycles seconds, not a fixed 5 s. For example,
                    // secondsToWait = 40 would give 8 cycles of 8 s each.
                    await Task.Delay(maxWaitCycles * 1000);
                }

                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);

                // Called only on the "No" path, after the overlay is hidden, so the checks run
                // against the device once it has had time to restart.
                await App.Instance.DoStartupChecks(false);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Triggered when the Reset command is invoked
        /// </summary>
        public Command ResetCommand { get; set; }


        #endregion

        /// <summary>
        /// These string properties read Device.Instance directly and return "--" when the value is
        /// null, empty or whitespace only. No change notification is raised here, so the values
        /// shown refresh only when the binding reads them again.
        /// </summary>
        public string Model
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.Model))
                {
                    return Device.Instance.DeviceInfos.Model;
                }

                return "--";
            }
        }

        public string SerialNumber
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.SerialNumber))
                {
                    return Device.Instance.DeviceInfos.SerialNumber;
                }

                return "--";
            }
        }

        public string Description
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.Description))
                {
                    return Device.Instance.DeviceInfos.Description;
                }

                return "--";
            }
        }

        public List<BoardInfos> AdditionalBoards
        {
            get
            {
                // Every board whose Address is 0, 1 or 0x03 is excluded, and all remaining boards
                // are returned as a new list built on each access.
                return Device.Instance.Boards.Where(x => !(x.Address == 0 || x.Address == 1 || x.Address == 0x03)).ToList();
            }
        }

        public bool HasAdditionalBoards
        {
            get
            {
                // Rebuilds the filtered list on each call, so this stays consistent with
                // AdditionalBoards at the moment it is read.
                return AdditionalBoards.Count > 0;
            }
        }

        public bool CanUpdateFirmware
        {
            get
            {
                // The device's CID is passed with each board's Id and firmware version, so lookups
                // are limited to entries for this device. The final argument true is what
                // distinguishes this search from the one in CanRevertToNonBeta.
                var currentCID = Device.Instance.DeviceInfos.CID;

                foreach (BoardInfos board in Device.Instance.Boards)
                {
                    var newFirmwareVersionForDeviceAndBoard = Device.FindNewFirmwareEntry(board.Id, board.FirmwareVersion, currentCID, true);

                    if (newFirmwareVersionForDeviceAndBoard != null)
                    {
                        // Returns true on the first board that has an entry. An empty Boards
                        // collection yields false.
                        return true;
                    }
                }

                return false;
            }
        }


        public bool CurrentFirmwareIsBeta
        {
            get
            {
                // True if at least one board reports a beta firmware version, and false for an
                // empty collection.
                foreach (BoardInfos board in Device.Instance.Boards)
                {
                    if (board.FirmwareVersionIsBeta)
                    {
                        return true;
                    }
                }

                return false;
            }
        }


        public bool CanRevertToNonBeta
        {
            get
            {
                // Only show downgrade buttons if any of the current
                // boards has a beta version installed
                if (!CurrentFirmwareIsBeta)
                {
                    // With no beta installed, the method returns before calling
                    // FindNewFirmwareEntry.
                    return false;
                }

                var currentCID = Device.Instance.DeviceInfos.CID;

                // Only add entries from the current device's CID
                foreach (BoardInfos board in Device.Instance.Boards)
                {
                    // look for the downgrade firmware entry
                    var downgradeFirmwareEntry = Device.FindNewFirmwareEntry(board.Id, board.FirmwareVersion, currentCID, false);

                    if (downgradeFirmwareEntry != null)
                    {
                        return true;
                    }
                }

                return false;
            }
        }



    }
}
