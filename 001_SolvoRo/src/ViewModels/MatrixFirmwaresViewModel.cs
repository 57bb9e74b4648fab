/*
 * Builds the firmware list for the matrix firmware page and shows a firmware's release notes on
 * request. With a device connected, it asks Device for a newer firmware entry for each board and
 * marks whether that update is relevant. Without a connection, it lists every firmware known to
 * CloudDataStore and marks none as relevant.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using SolvoRo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    public class MatrixFirmwaresViewModel : BaseViewModel
    {
        /// <summary>
        /// Wraps a Firmware for binding. All derived text comes from the wrapped firmware, so
        /// Firmware must be set before the view reads these properties.
        /// </summary>
        public class FirmwareItem
        {
            public Firmware Firmware { get; set; }
            public string CurrentVersion { get; set; }
            public bool IsRelevant { get; set; }
            public bool IsNotRelevant => !IsRelevant;
            public bool HasNews => !string.IsNullOrWhiteSpace(Firmware.ReleaseNotes);
            /// <summary>
            /// Beta builds get an M suffix: revision 12 as a beta shows as 12M.
            /// </summary>
            public string Revision => Firmware.IsBeta ? $"{Firmware.Revision}M" : $"{Firmware.Revision}";
            /// <summary>
            /// Removes every occurrence of .bin from the file name, not only the extension.
            /// </summary>
            public string BinaryName => Firmware.FileName.Replace(".bin", "");
            public string BoardName => BoardIdToName(Firmware.BoardID);
        }

        public List<FirmwareItem> Firmwares { get; } = new List<FirmwareItem>();
        public Command ShowFirmwareReleaseNotesCommand { get; private set; }

        /// <summary>
        /// Maps numeric board IDs to display names. IDs 11 and 12 both give PRO 1, 13 and 14 both
        /// give PRO 2, and any ID not listed, such as 7, gives &lt;unknown_board&gt;.
        /// </summary>
        private static string BoardIdToName(int id)
        {
            switch (id)
            {
                case 1: return $"D1";
                case 2: return $"D2";
                case 3: return $"D3";
                case 4: return $"D4";
                case 5: return $"Flex";
                case 6: return $"Compact";
                case 8: return $"ECO4";
                case 9: return $"ECO6";
                case 10: return $"TOP FOOD";
                case 11: return $"PRO 1";
                case 12: return $"PRO 1";
                case 13: return $"PRO 2";
                case 14: return $"PRO 2";
                case 15: return $"EVO6";
                case 16: return $"VEX";
                case 19: return $"ECO5";
                case 22: return $"PHARMA";
                case 30: return $"FSC";
                case 31: return $"REPEATER";
                default: return $"<unknown_board>";
            }
        }

        public MatrixFirmwaresViewModel()
        {
            // Prepare commands
            ShowFirmwareReleaseNotesCommand = new Command(async (f) =>
            {
                // The command parameter must be a Firmware; any other parameter is ignored with no
                // message.
                if (!(f is Firmware fw)) return;
                var revision = fw.IsBeta ? $"{fw.Revision}M" : $"{fw.Revision}";
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(fw.ReleaseNotes, $"Rev {revision} {BoardIdToName(fw.BoardID)} BOARD");
            });

            if (Device.Instance.IsConnected)
            {
                var productId = Device.Instance.DeviceInfos.CID;
                foreach (var bi in Device.Instance.Boards)
                {
                    var newFw = Device.FindNewFirmwareEntry(bi.Id, bi.FirmwareVersion, productId, true);
                    if (newFw == null) newFw = Device.FindNewFirmwareEntry(bi.Id, -1, productId, true);   // try with any non-beta version
                    // An update is relevant when the found revision is higher, or equal but beta:
                    // with installed version 5, a found 6 or 5M is relevant, while a found
                    // non-beta 5 is not.
                    if (newFw != null) Firmwares.Add(new FirmwareItem
                    {
                        Firmware = newFw,
                        CurrentVersion = bi.CompleteFirmwareVersion,
                        IsRelevant = newFw.Revision > bi.FirmwareVersion || (newFw.Revision == bi.FirmwareVersion && newFw.IsBeta)
                    });
                }
            }
            else {
                // No board versions are known without a connection, so every item gets "0" as its
                // current version and none is marked relevant.
                Firmwares = CloudDataStore.Instance.Firmwares.Select(x => new FirmwareItem { Firmware = x, CurrentVersion = "0", IsRelevant = false }).ToList();
            }
        }
    }
}
