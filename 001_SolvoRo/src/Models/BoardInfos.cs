/*
 * Turns name/value pairs read from a device into the identity of one board: address, board id,
 * hardware and firmware revisions and serial number. The list constructor looks each field up by
 * name, ignoring case, and parses it, while the parameterless one leaves every property at its
 * default. CompleteFirmwareVersion and BoardName are computed on each read from FirmwareVersion,
 * FirmwareVersionIsBeta and Id, so they follow any later change to those properties.
 */
using SolvoRo.Communication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvoRo.Models
{
    /// <summary>
    /// Model class that holds device information relative to device's member boards.
    /// </summary>
    public class BoardInfos
    {

        #region properties

        public int Address { get; set; }
        public int Id { get; set; }
        public string HardwareVersion { get; set; }
        public int FirmwareVersion { get; set; }
        public bool FirmwareVersionIsBeta { get; set; }
        public ulong SerialNumber { get; set; }
        /// <summary>
        /// Rebuilds the textual revision from its parts: version 12 with the beta flag set gives
        /// "12M", and without it gives "12", the same form the constructor splits apart.
        /// </summary>
        public string CompleteFirmwareVersion
        {
            get
            {
                if (FirmwareVersionIsBeta)
                    return $"{FirmwareVersion}M";
                else
                    return $"{FirmwareVersion}";
            }
        }

        public string BoardName
        {
            get
            {
                // Maps Id to a display name. Several ids share a name (6 and 21 give Compact, 11
                // and 12 give PRO 1, 13 and 14 give PRO 2), and any id not listed, including the
                // default 0 when no BOARD ID was loaded, gives "<unknown_board>".
                if (Id == 1) return "D1";
                else if (Id == 2) return "D2";
                else if (Id == 3) return "D3";
                else if (Id == 4) return "D4";
                else if (Id == 5) return "Flex";
                else if (Id == 6) return "Compact";
                else if (Id == 21) return "Compact";
                else if (Id == 8) return "ECO4";
                else if (Id == 9) return "ECO6";
                else if (Id == 10) return "TOP FOOD";
                else if (Id == 11) return "PRO 1";
                else if (Id == 12) return "PRO 1";
                else if (Id == 13) return "PRO 2";
                else if (Id == 14) return "PRO 2";
                else if (Id == 15) return "EVO6";
                else if (Id == 16) return "VEX";
                else if (Id == 19) return "ECO5";
                else if (Id == 22) return "PHARMA";
                else if (Id == 30) return "FSC";
                else if (Id == 31) return "REPEATER";
                else
                    return "<unknown_board>";
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public BoardInfos()
        {

        }

        /// <summary>
        /// Constructor. Builds an instance of this class starting from data loaded from device.
        /// </summary>
        /// <param name="loadedData"></param>
        public BoardInfos(List<DeviceInfoData> loadedData)
        {
            // FirstOrDefault takes the first entry whose name matches ignoring case, so later
            // duplicates are ignored; a missing entry or a value that does not parse leaves
            // Address at 0. The same pattern repeats for each field below.
            var addrStr = loadedData.FirstOrDefault(x => x.Name.Equals("BOARD ADDRESS", StringComparison.InvariantCultureIgnoreCase));
            if (addrStr != null)
            {
                if (int.TryParse(addrStr.Value, out var addr))
                {
                    this.Address = addr;
                }
            }

            var boardIdStr = loadedData.FirstOrDefault(x => x.Name.Equals("BOARD ID", StringComparison.InvariantCultureIgnoreCase));
            if (boardIdStr != null)
            {
                if (int.TryParse(boardIdStr.Value, out var boardId))
                {
                    this.Id = boardId;
                }
            }

            var hwVer = loadedData.FirstOrDefault(x => x.Name.Equals("HW REVISION", StringComparison.InvariantCultureIgnoreCase));
            if (hwVer != null)
            {
                this.HardwareVersion = hwVer.Value;
            }

            var fwVer = loadedData.FirstOrDefault(x => x.Name.Equals("FW REVISION", StringComparison.InvariantCultureIgnoreCase));
            if (fwVer != null)
            {
                // A trailing M in either case marks a beta build: "12M" or "12m" becomes
                // FirmwareVersion 12 with FirmwareVersionIsBeta true.
                if (fwVer.Value.EndsWith("M", StringComparison.InvariantCultureIgnoreCase))
                {
                    FirmwareVersion = int.Parse(fwVer.Value.Substring(0, fwVer.Value.Length - 1));
                    FirmwareVersionIsBeta = true;
                }
                else
                {
                    if (int.TryParse(fwVer.Value, out var version))
                    {
                        FirmwareVersion = version;
                    }
                    else
                    {
                        // A value without M that is not an integer, such as "abc", sets the
                        // version to 0 and leaves the beta flag false.
                        FirmwareVersion = 0;
                    }
                }
            }

            var serNumberStr = loadedData.FirstOrDefault(x => x.Name.Equals("SERIAL NUMBER", StringComparison.InvariantCultureIgnoreCase));
            if (serNumberStr != null)
            {
                // Parsed as an unsigned 64-bit number, so a negative or oversized value fails to
                // parse and SerialNumber stays 0.
                if (ulong.TryParse(serNumberStr.Value, out var serNumber))
                {
                    this.SerialNumber = serNumber;
                }
            }
        }
    }
}
