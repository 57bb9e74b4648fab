using SolvoRo.Communication;
using SolvoRo.Models;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using Microcharts;
using System.Threading.Tasks;
using SkiaSharp;
using Xamarin.Forms;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Device = SolvoRo.Communication.Device;

namespace SolvoRo.ViewModels
{
    using Tools = SolvoRo.Communication.Tools;
    public class ShareViewModel : BaseViewModel
    {
        /// <summary>
        /// Device details property
        /// </summary>
        private string deviceDetails = "";
        public string DeviceDetails
        {
            get => deviceDetails;
            // Only the load method writes this text, so the shared content always comes from the
            // last preparation.
            private set => SetProperty(ref deviceDetails, value);
        }


        /// <summary>
        /// Share command
        /// </summary>
        public Command SendCommand { get; set; }

        /// <summary>
        /// Load devide details command
        /// </summary>
        public Command LoadDeviceDetailsCommand { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public ShareViewModel()
        {
            // Register commands
            SendCommand = new Command(() => ExecuteSendCommand());

            // Executed straight from the constructor, so the device is queried as soon as the view
            // model is created.
            LoadDeviceDetailsCommand = new Command(async () => await ExecuteLoadDeviceDetailsCommand());

            // Initialize
            LoadDeviceDetailsCommand.Execute(null);
        }

        /// <summary>
        /// Share ingo content
        /// </summary>
        private void ExecuteSendCommand()
        {
            // Shares whatever DeviceDetails holds at that moment, which is an empty string while
            // loading or after a failed load.
            CrossShare.Current.Share(new ShareMessage
            {
                Title = "SolvoRo Share info",
                Text = DeviceDetails
            });
        }


        /// <summary>
        /// Load device details
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteLoadDeviceDetailsCommand()
        {
            try
            {
                // Cleared first so stale text is not shown or shared while new data is prepared;
                // after a failure it stays empty.
                DeviceDetails = "";

                DeviceDetails = await PrepareDeviceDetails();
            }
            catch (Exception)
            {
                // Any exception from the preparation, including one from a device query, ends
                // here; the loading indicator has already been hidden by PrepareDeviceDetails.
                await UserDialogs.Instance.AlertAsync("Unable to read device details", "Error");
            }
        }



        /// <summary>
        /// Prepare device details text
        /// </summary>
        /// <returns></returns>
        private async Task<string> PrepareHeading()
        {
            // Request needed data
            List<DisplayParameterItem> displayParameters = await Device.GetDisplayParameters(false);

            // Read values
            string outHeader = "";
            // Reads DeviceInfos, which PrepareDeviceDetails refreshes just before calling this
            // method.
            outHeader += "Model: " + Device.Instance.DeviceInfos.Model + "\n";
            outHeader += "S/N: " + Device.Instance.DeviceInfos.SerialNumber + "\n";
            outHeader += $"CID: {Device.Instance.DeviceInfos.CID}\n\n";
            outHeader += $"ID Group: {Device.Instance.DeviceInfos.DealerId}\n\n";

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.MacAddress) == true)
            {
                outHeader += "Mac Address: --\n";
            }
            else
            {
                outHeader += "Mac Address: " + Device.Instance.DeviceInfos.MacAddress + "\n";
            }

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.ExternalSSID) == true)
            {
                outHeader += "Router SSID: --\n";
            }
            else
            {
                outHeader += "Router SSID: " + Device.Instance.DeviceInfos.ExternalSSID + "\n";
            }

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.ExternalIP) == true)
            {
                outHeader += "Router IP: 0.0.0.0\n";
            }
            else
            {
                outHeader += "Router IP: " + Device.Instance.DeviceInfos.ExternalIP + "\n";
            }

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.ExternalNetmask) == true)
            {
                outHeader += "Router Netmask: 0.0.0.0\n";
            }
            else
            {
                outHeader += "Router Netmask: " + Device.Instance.DeviceInfos.ExternalNetmask + "\n";
            }

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.ExternalGateway) == true)
            {
                outHeader += "Router Gateway: 0.0.0.0\n";
            }
            else
            {
                outHeader += "Router Gateway: " + Device.Instance.DeviceInfos.ExternalGateway + "\n";
            }

            if (String.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.CloudConnectionStatus) == true)
            {
                outHeader += "Cloud Connection: --\n";
            }
            else
            {
                outHeader += "Cloud Connection: " + Device.Instance.DeviceInfos.CloudConnectionStatus + "\n";
            }


            // A null parameter list gives "--" for both the registration and email lines.
            if (displayParameters == null)
            {
                outHeader += "Registered to: --\n";
            }
            else
            {
                // RCN is looked up by name, ignoring case. It is shown only when it differs from
                // its default value, so a value left at its default reads as not registered.
                var rcnParameter = displayParameters.FirstOrDefault(i => i.Name.Equals("RCN", StringComparison.InvariantCultureIgnoreCase));
                if (rcnParameter != null && (rcnParameter.Value != rcnParameter.DefaultValue))
                {
                    outHeader += "Registered to: " + rcnParameter.Value + "\n";
                }
                else
                {
                    outHeader += "Registered to: --\n";
                }
            }

            if (displayParameters == null)
            {
                outHeader += "Email: --\n\n";
            }
            else
            {
                // REM follows the same rule as RCN. Its line ends with a blank line that separates
                // the identity part from the board list.
                var remParameter = displayParameters.FirstOrDefault(i => i.Name.Equals("REM", StringComparison.InvariantCultureIgnoreCase));
                if (remParameter != null && (remParameter.Value != remParameter.DefaultValue))
                {
                    outHeader += "Email: " + remParameter.Value + "\n\n";
                }
                else
                {
                    outHeader += "Email: --\n\n";
                }
            }

            outHeader += "Connected boards:\n\n";
            // Each board adds serial, hardware and firmware version lines followed by a blank
            // line.
            foreach (var board in Device.Instance.Boards)
            {
                outHeader += $"S/N: {board.SerialNumber}\n";
                outHeader += "HW version: " + board.HardwareVersion + "\n";
                outHeader += $"FW version: {board.FirmwareVersion}\n\n";
            }

            // Output
            return outHeader;
        }

        /// <summary>
        /// Prepare device details text
        /// </summary>
        /// <returns></returns>
        private async Task<string> PrepareBoardInfo(int boardAddress)
        {
            // Request needed data
            List<ParameterItem> parameters = await Device.GetParameters(false, boardAddress);
            List<RealtimeItem> realtime = await Device.GetRealtimeValues(true, boardAddress, true);
            DateTime day = (DateTime)Device.Instance.DeviceDate;
            // The log samples for the device's current date are read from this board and decoded
            // using that same day.
            List<EventLogItem> events = Device.DecodeLogEvents(await Device.ReadLogSamplesOfDay(day, boardAddress), day);

            // Read values
            string outData = "";

            // Setpoint
            if (parameters == null)
            {
                outData += "Setpoint: unknown\n";
            }
            else
            {
                ParameterItem pItem = parameters.FirstOrDefault(i => i.Name.Equals("SPU", StringComparison.InvariantCultureIgnoreCase));
                if (pItem != null)
                {
                    // The SPU value is written with one decimal, so 4 becomes "Setpoint: 4.0°C".
                    outData += $"Setpoint: {pItem.Value:0.0}°C\n";
                }
                else
                {
                    outData += "Setpoint: unknown\n";
                }
            }

            // Probe 1
            if (realtime == null)
            {
                outData += "Probe S1: unknown\n";
            }
            else
            {
                // Probes S1 to S3 come from the NTC keys and go through Tools.SaturateValue in NTC
                // mode before the °C suffix is added.
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S1_NTC", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += "Probe S1: " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.NTC, 1) + "°C\n";
                }
                else
                {
                    outData += "Probe S1: unknown\n";
                }
            }

            // Probe 2
            if (realtime == null)
            {
                outData += "Probe S2: unknown\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S2_NTC", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += "Probe S2: " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.NTC, 1) + "°C\n";
                }
                else
                {
                    outData += "Probe S2: unknown\n";
                }
            }

            // Probe 3
            if (realtime == null)
            {
                outData += "Probe S3: unknown\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S3_NTC", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += "Probe S3: " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.NTC, 1) + "°C\n";
                }
                else
                {
                    outData += "Probe S3: unknown\n";
                }
            }

            // Probe 4
            string sName = "S4";
            // The fourth probe depends on device type. Pharma devices read S6_PTX_TH labelled
            // PT1000 in PT mode with °C. Other devices read S4_RH as humidity with a % suffix.
            if (Device.Instance.DeviceType == DeviceType.Pharma)
            {
                sName = "PT1000";
            }
            if (realtime == null)
            {
                outData += "Probe " + sName + ": unknown\n";
            }
            else if (Device.Instance.DeviceType == DeviceType.Pharma)
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S6_PTX_TH", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += "Probe " + sName + ": " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.PT, 1) + "°C\n";
                }
                else
                {
                    outData += "Probe " + sName + ": unknown\n";
                }
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S4_RH", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += "Probe " + sName + ": " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.Humidity, 0) + "%\n";
                }
                else
                {
                    outData += "Probe " + sName + ": unknown\n";
                }
            }

            // Probe Ptm
            if (Device.Instance.DeviceType == DeviceType.Pharma)
            {
                // The PTm line exists only on Pharma devices; other types get no line for it at
                // all.
                if (realtime == null)
                {
                    outData += "Probe PTm: unknown\n";
                }
                else
                {
                    var rItem = realtime.FirstOrDefault(i => i.Key.Equals("S5_PTX_MON", StringComparison.InvariantCultureIgnoreCase));
                    if (rItem != null)
                    {
                        outData += "Probe PTm: " + Tools.SaturateValue(rItem.MainValue, RealtimeSaturationMode.PT, 1) + "°C\n";
                    }
                    else
                    {
                        outData += "Probe PTm: unknown\n";
                    }
                }
            }

            // Blank line between the probe readings and the limits.
            outData += "\n";

            // Alarm thresholds
            if (parameters == null)
            {
                outData += "Limits: unknown/unknown/unknown\n\n";
            }
            else
            {
                // The line is written low/high/delay, from ALL, ALH and ALD. For example, ALL -2,
                // ALH 8 and ALD 30 give "Limits: -2.0°C/8.0°C/30m".
                ParameterItem pItemH = parameters.FirstOrDefault(i => i.Name.Equals("ALH", StringComparison.InvariantCultureIgnoreCase));
                ParameterItem pItemL = parameters.FirstOrDefault(i => i.Name.Equals("ALL", StringComparison.InvariantCultureIgnoreCase));
                ParameterItem pItemD = parameters.FirstOrDefault(i => i.Name.Equals("ALD", StringComparison.InvariantCultureIgnoreCase));
                string strH = (pItemH == null) ? "unknown" : $"{pItemH.Value:0.0}°C";
                string strL = (pItemL == null) ? "unknown" : $"{pItemL.Value:0.0}°C";
                string strD = (pItemD == null) ? "unknown" : $"{pItemD.Value}m";
                outData += "Limits: " + strL + "/" + strH + "/" + strD + "\n\n";
            }

            // Tuning
            if (realtime == null)
            {
                outData += "Tuning: unknown/unknown\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("_TUNING_", StringComparison.InvariantCultureIgnoreCase));
                if (rItem == null)
                {
                    outData += "Tuning: unknown/unknown\n";
                }
                else if (rItem.SecondaryValue.HasValue == true)
                {
                    // With a secondary value the line reads main/secondary, such as "Tuning:
                    // 3.5/1.2°C"; without one the second part reads "unknown" before the °C
                    // suffix.
                    outData += $"Tuning: {rItem.MainValue:0.0}/{rItem.SecondaryValue.Value:0.0}°C\n";
                }
                else
                {
                    outData += $"Tuning: {rItem.MainValue:0.0}/unknown°C\n";
                }
            }

            // Delta T
            if (realtime == null)
            {
                outData += "Delta: unknown\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("DELTAT", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += $"Delta: {rItem.MainValue:0.0}°C\n";
                }
                else
                {
                    outData += "Delta: unknown\n";
                }
            }

            // K1H
            if (realtime == null)
            {
                outData += "Compressor 1h: unknown\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("K1H", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += $"Compressor 1h: {rItem.MainValue:0.0}%\n";
                }
                else
                {
                    // A missing K1H item shows "--", while a missing realtime list shows
                    // "unknown".
                    outData += "Compressor 1h: --\n";
                }
            }

            // Power supply
            if (realtime == null)
            {
                outData += "Power supply: unknown\n\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("VDC", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    outData += $"Power supply: {rItem.MainValue:0.0}V\n\n";
                }
                else
                {
                    outData += "Power supply: unknown\n\n";
                }
            }

            // Relays
            if (realtime == null)
            {
                outData += "Relays: unknown\n\n";
            }
            else
            {
                var rItem = realtime.FirstOrDefault(i => i.Key.Equals("DIGOUT_CTR", StringComparison.InvariantCultureIgnoreCase));
                if (rItem != null)
                {
                    // The DIGOUT_CTR value is cast to UInt32 and decoded into relay text by
                    // Device.ExtractReleOutputs.
                    outData += "Relays: " + Device.ExtractReleOutputs((UInt32)rItem.MainValue) + "\n\n";
                }
                else
                {
                    outData += "Relays: unknown\n\n";
                }
            }

            // Parameters
            if (parameters != null && parameters.Count > 0)
            {
                outData += "Parameters:\n\n";

                // The display and controller configuration file names head the parameter dump.
                outData = outData + Device.Instance.DeviceInfos.DisplayConfigurationFileName + ", " + Device.Instance.DeviceInfos.ControllerConfigurationFileName + "\n\n";

                // Counts parameters on the current line and wraps after four. Null entries are
                // skipped and not counted.
                int cnt = 0;
                foreach (var param in parameters)
                {
                    if (param != null)
                    {
                        string pName = param.Name;
                        string sValue = param.Value.ToString();

                        outData += pName + "=" + sValue + " ";
                        if (++cnt == 4)
                        {
                            outData += "\n";
                            cnt = 0;
                        }
                    }
                }

                // With 10 parameters the lines hold 4, 4 and 2, so cnt ends at 2 and two newlines
                // close the last line and add a gap. With 8, cnt is already 0 after a wrap, so one
                // newline gives the gap.
                if (cnt == 0)
                {
                    outData += "\n";
                }
                else
                {
                    outData += "\n\n";
                }
            }

            // Events
            if ((events == null) || (events.Count == 0))
            {
                // This message has no trailing newline; PrepareDeviceDetails adds a newline before
                // the timestamp.
                outData += "No recent events";
            }
            else
            {
                // At most the first three events are listed, in the order DecodeLogEvents returned
                // them.
                for (int i = 0; ((i < 3) && (i < events.Count)); i++)
                {
                    var entry = events[i];
                    outData += entry.Description + " [" + entry.StartTimeString + "] - [" + entry.EndTimeString + "]\n";
                }
            }

            // Output
            return outData;
        }


        /// <summary>
        /// Prepare device details text
        /// </summary>
        /// <returns></returns>
        private async Task<string> PrepareDeviceDetails()
        {
            // The loading indicator stays up during all device queries below and is removed in the
            // finally block.
            UserDialogs.Instance.ShowLoading("Preparing data");

            try
            {
                // Device info is refreshed first because the heading reads DeviceInfos and
                // Device.Instance fields.
                await Device.GetDeviceInfo(false, true);

                // Get heading
                string outContent = await PrepareHeading();

                // The main board is queried with 1. Board B uses 3, and only when a secondary
                // controller board is reported.
                outContent += await PrepareBoardInfo(1);

                // Prepare board B
                if (Device.Instance.HasSecondaryControllerBoard == true)
                {
                    outContent += "\n\nBoard B\n";
                    outContent += await PrepareBoardInfo(3);
                }

                // Prepare time stamp
                string sDateTime = System.DateTime.Now.ToString("dd.MM.yyyy - HH:mm");
                outContent = outContent + "\nGenerated: " + sDateTime;

                return outContent;
            }
            finally
            {
                // Runs on success and on failure; an exception still reaches
                // ExecuteLoadDeviceDetailsCommand, which shows the alert.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
