/*
 * Keeps a single shared model of the connected controller and exposes it as bindable properties,
 * with static methods that drive the device through TCPClient.Instance and write the results back
 * into that model. Setup runs the required order: read device and board info, load the log layout,
 * detect the device type, then read live values. Type detection (from parameter bit fields)
 * decides which realtime rows feed the main and secondary readings and how they are labelled. The
 * log part turns raw sample bytes into numbers and into start/end event records, using the layout
 * loaded by ReadLogConfigFile. Most device calls return early when IsConnected is false and treat
 * a non-empty returned string as an error message.
 */
using Acr.UserDialogs;
using SolvoRo.Models;
using SolvoRo.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolvoRo.Communication
{
    /// <summary>
    /// State lives on one instance reached through Instance, and the static methods write into it.
    /// Derived read-only properties have no setters of their own, so the setters of the values they
    /// depend on raise extra PropertyChanged notifications for them. A new derived property must be
    /// added to those setter notifications, or bound views will not refresh it.
    /// </summary>
    public class Device : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Written by CheckDeviceConnection; almost every device call checks it first and does
        /// nothing when it is false.
        /// </summary>
        private bool isConnected = false;
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                // SetProperty notifies IsConnected only when the value changes; IsNotConnected has
                // no setter, so it is notified here by hand.
                SetProperty(ref isConnected, value);
                OnPropertyChanged(nameof(IsNotConnected));
            }
        }
        public bool IsNotConnected { get { return !IsConnected; } }

        /// <summary>
        /// Null means the device time is unknown: disconnected, a realtime field was missing, or
        /// the fields did not form a valid date.
        /// </summary>
        private DateTime? deviceDateTime = null;
        public DateTime? DeviceDateTime
        {
            get
            {
                // Inside the Xamarin.Forms designer the getter returns the local clock instead of
                // the stored value.
                if (Xamarin.Forms.DesignMode.IsDesignModeEnabled)
                    return DateTime.Now;
                else
                    return deviceDateTime;
            }
            set
            {
                // The three date and time views are computed from this value, so each is notified
                // whenever it is set.
                SetProperty(ref deviceDateTime, value);
                OnPropertyChanged(nameof(DeviceDateTimeString));
                OnPropertyChanged(nameof(DeviceDate));
                OnPropertyChanged(nameof(DeviceTime));
            }
        }

        /// <summary>
        /// Falls back to today's date when the device time is unknown, so a binding always gets a
        /// non-null date.
        /// </summary>
        public DateTime? DeviceDate
        {
            get
            {
                try
                {
                    // With no device time, the null-conditional yields null and the coalesce
                    // supplies the local date instead.
                    return DeviceDateTime?.Date ?? DateTime.Now;
                }
                catch (Exception)
                {
                    return DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Time-of-day counterpart of DeviceDate, falling back to the local time of day when the
        /// device time is unknown.
        /// </summary>
        public TimeSpan? DeviceTime
        {
            get
            {
                try
                {
                    return DeviceDateTime?.TimeOfDay ?? DateTime.Now.TimeOfDay;
                }
                catch (Exception)
                {
                    return DateTime.Now.TimeOfDay;
                }
            }
        }

        /// <summary>
        /// Uses the access point friendly name when it has visible text, otherwise the model.
        /// GetDeviceInfo raises the notification for this property itself after it replaces
        /// DeviceInfos.
        /// </summary>
        public string NameToDisplay
        {
            get
            {
                if (string.IsNullOrWhiteSpace(DeviceInfos.AccessPointFriendlyName))
                    return DeviceInfos.Model;
                else
                    return DeviceInfos.AccessPointFriendlyName;
            }
        }

        /// <summary>
        /// Reads the backing field, not the property, so the designer override in DeviceDateTime
        /// does not apply here. The format is two-digit day, month and four-digit year joined by
        /// dashes, three spaces, then 24-hour hours and minutes.
        /// </summary>
        public string DeviceDateTimeString
        {
            get
            {
                if (deviceDateTime == null)
                    return "-";
                else
                    return deviceDateTime.Value.ToString("dd-MM-yyyy   HH:mm");
            }
        }

        /// <summary>
        /// Set by GetDeviceInfo: true when at least one reported board has a matching newer entry
        /// in the cloud firmware catalogue.
        /// </summary>
        private bool hasFirmwareUpdates = false;
        public bool HasFirmwareUpdates
        {
            get { return hasFirmwareUpdates; }
            set { SetProperty(ref hasFirmwareUpdates, value); }
        }

        /// <summary>
        /// Set by GetDeviceInfo: true when any of the newer firmware entries found is a beta.
        /// </summary>
        private bool firmwareUpdateIsBeta = false;
        public bool FirmwareUpdateIsBeta
        {
            get { return firmwareUpdateIsBeta; }
            set { SetProperty(ref firmwareUpdateIsBeta, value); }
        }
        /// <summary>
        /// "Beta" when the update flag says beta, otherwise "New".
        /// </summary>
        public string FirmwareUpdateString { get { return (FirmwareUpdateIsBeta ? "Beta" : "New"); } }

        /// <summary>
        /// Starts as Unknown and is set only by GetDeviceType; many other members branch on it,
        /// including the realtime table lookups.
        /// </summary>
        private DeviceType deviceType = DeviceType.Unknown;
        public DeviceType DeviceType
        {
            get { return deviceType; }
            set
            {
                // HasColdroomSecondaryValue is computed from the type, so both it and its negation
                // are notified with every type change.
                SetProperty(ref deviceType, value);
                OnPropertyChanged(nameof(HasColdroomSecondaryValue));
                OnPropertyChanged(nameof(HasNotColdroomSecondaryValue));
            }
        }
        /// <summary>
        /// Main reading shown for the room; null is shown as "--".
        /// </summary>
        private float? coldRoomMainValue = null;
        public float? ColdRoomMainValue
        {
            get { return coldRoomMainValue; }
            set
            {
                // The display string is built from this value, so it is notified too.
                SetProperty(ref coldRoomMainValue, value);
                OnPropertyChanged(nameof(ColdRoomMainValueString));
            }
        }

        /// <summary>
        /// Rounds to one decimal, passes the result to Tools.SaturateValue with the current
        /// saturation mode and one decimal, and appends the unit string. For example 4.27 is
        /// rounded to 4.3 before saturation.
        /// </summary>
        public string ColdRoomMainValueString
        {
            get
            {
                if (!coldRoomMainValue.HasValue)
                    return "--";
                return Tools.SaturateValue(Math.Round(coldRoomMainValue.Value, 1), ColdRoomMainValueSaturationMode, 1) + ColdRoomMainValueUnitMeasureString;
            }
        }
        /// <summary>
        /// Plain auto-property with no notification. UpdateDeviceDateTimeAndColdRoomValues sets it
        /// before the value, so the string notified by the value setter is built with the new mode.
        /// </summary>
        public RealtimeSaturationMode ColdRoomMainValueSaturationMode { get; set; } = RealtimeSaturationMode.None;

        /// <summary>
        /// Unit text appended to the main reading; it is reset to an empty string whenever the
        /// reading is cleared.
        /// </summary>
        private string coldRoomMainValueUnitMeasureString = null;
        public string ColdRoomMainValueUnitMeasureString
        {
            get { return coldRoomMainValueUnitMeasureString; }
            set
            {
                // Changing the unit changes the built string, so that string is notified as well.
                SetProperty(ref coldRoomMainValueUnitMeasureString, value);
                OnPropertyChanged(nameof(ColdRoomMainValueString));
            }
        }

        /// <summary>
        /// Second reading (evaporator-side probe or humidity, depending on type); null is shown as
        /// "--".
        /// </summary>
        private float? coldRoomSecondaryValue = null;
        public float? ColdRoomSecondaryValue
        {
            get { return coldRoomSecondaryValue; }
            set
            {
                // The string, unit and colour bindings for the second reading are refreshed
                // together whenever the value changes.
                SetProperty(ref coldRoomSecondaryValue, value);
                OnPropertyChanged(nameof(ColdRoomSecondaryValueString));
                OnPropertyChanged(nameof(ColdRoomSecondaryValueUnitMeasureString));
                OnPropertyChanged(nameof(ColdRoomSecondaryValueColor));
            }
        }
        /// <summary>
        /// Same pipeline as the main string, except that the two Clima types round to whole numbers
        /// with zero decimals; for them the source row is S4_RH, so for example 55.6 is shown as
        /// 56.
        /// </summary>
        public string ColdRoomSecondaryValueString
        {
            get
            {
                if (!coldRoomSecondaryValue.HasValue)
                    return "--";
                // The two Clima types read the humidity row S4_RH as their second value, hence
                // zero decimals.
                if (DeviceType == DeviceType.Clima_NoSetRh || DeviceType == DeviceType.Clima_SetRh)
                    return Tools.SaturateValue(Math.Round(coldRoomSecondaryValue.Value, 0), ColdRoomSecondaryValueSaturationMode, 0) + ColdRoomSecondaryValueUnitMeasureString;
                else
                    return Tools.SaturateValue(Math.Round(coldRoomSecondaryValue.Value, 1), ColdRoomSecondaryValueSaturationMode, 1) + ColdRoomSecondaryValueUnitMeasureString;
            }
        }
        /// <summary>
        /// Set together with the main mode by UpdateDeviceDateTimeAndColdRoomValues: NTC for the
        /// second-zone probes, Humidity for Clima, None otherwise.
        /// </summary>
        public RealtimeSaturationMode ColdRoomSecondaryValueSaturationMode { get; set; } = RealtimeSaturationMode.None;
        /// <summary>
        /// Unit text for the second reading; cleared to an empty string for Pharma on each update.
        /// </summary>
        private string coldRoomSecondaryValueUnitMeasureString = null;
        public string ColdRoomSecondaryValueUnitMeasureString
        {
            get { return coldRoomSecondaryValueUnitMeasureString; }
            set
            {
                // Notifies the built string, since it ends with this unit.
                SetProperty(ref coldRoomSecondaryValueUnitMeasureString, value);
                OnPropertyChanged(nameof(ColdRoomSecondaryValueString));
            }
        }

        /// <summary>
        /// Picks one of two fixed colours from IsOn; the IsOn setter raises the notification for
        /// it.
        /// </summary>
        public Color ColdRoomValueColor
        {
            get { return IsOn ? Color.FromHex("#338ED8") : Color.FromHex("#666666"); }
        }
        /// <summary>
        /// Same on/off choice for the second reading; it is notified when the second value changes.
        /// </summary>
        public Color ColdRoomSecondaryValueColor
        {
            get { return IsOn ? Color.FromHex("#000000") : Color.FromHex("#666666"); }
        }
        /// <summary>
        /// False for the two Bacchus mono types, Pharma, both Monotemperatura types and Unknown.
        /// The Bacchus mono types average their second probe into the main reading instead of
        /// showing it separately.
        /// </summary>
        public bool HasColdroomSecondaryValue
        {
            get
            {
                return DeviceType != DeviceType.Bacchus_Mono_S2 &&
                    DeviceType != DeviceType.Bacchus_Mono_S3 &&
                    DeviceType != DeviceType.Pharma &&
                    DeviceType != DeviceType.Monotemperatura &&
                    DeviceType != DeviceType.Monotemperatura_DoppioEvaporatore &&
                    DeviceType != DeviceType.Unknown;
            }
        }
        /// <summary>
        /// Negation for bindings that need the opposite visibility; notified alongside the positive
        /// form by the DeviceType setter.
        /// </summary>
        public bool HasNotColdroomSecondaryValue
        {
            get { return !HasColdroomSecondaryValue; }
        }

        /// <summary>
        /// True when a FAULTS_CTR or ALARMS_CTR realtime value on any read controller is non-zero.
        /// </summary>
        private bool hasActiveEvents = false;
        public bool HasActiveEvents
        {
            get { return hasActiveEvents; }
            set { SetProperty(ref hasActiveEvents, value); }
        }

        /// <summary>
        /// Set from bit 0 of the VSC parameter in GetDeviceType and kept unchanged when that
        /// parameter is absent. GetRealtimeValues uses it to show VSC_RPM and hide K1H, or the
        /// reverse.
        /// </summary>
        public bool HasInverterCompressor { get; set; } = false;

        /// <summary>
        /// From the DVS_CTR realtime value: on unless that value equals DeviceState.Off, and also
        /// on when the row is missing.
        /// </summary>
        private bool isOn = false;
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                // The main reading colour depends on this flag, so it is refreshed here.
                SetProperty(ref isOn, value);
                OnPropertyChanged(nameof(ColdRoomValueColor));
            }
        }

        /// <summary>
        /// Replaced by a new object by GetDeviceInfo and on disconnect; UpdateWifiConnectionStatus
        /// instead updates the existing object in place, which raises no DeviceInfos notification
        /// from this class.
        /// </summary>
        private DeviceInfos deviceInfos = new DeviceInfos();
        public DeviceInfos DeviceInfos
        {
            get { return deviceInfos; }
            set
            {
                SetProperty(ref deviceInfos, value);
            }
        }

        /// <summary>
        /// Shared fallback returned when a board address is missing, so DisplayBoardInfos and
        /// ControllerBoardInfos never return null. Every missing-board lookup returns this same
        /// object, so it must not be modified.
        /// </summary>
        private static readonly BoardInfos defaultBoardInfos = new BoardInfos();
        /// <summary>
        /// Rebuilt by GetDeviceInfo from the boards list in the info response; cleared on
        /// disconnect.
        /// </summary>
        public List<BoardInfos> boards = new List<BoardInfos>();
        public List<BoardInfos> Boards
        {
            get { return boards; }
            set
            {
                SetProperty(ref boards, value);
            }
        }
        /// <summary>
        /// The board at address 0.
        /// </summary>
        public BoardInfos DisplayBoardInfos
        {
            get { return Boards.FirstOrDefault(x => x.Address == 0) ?? defaultBoardInfos; }
        }
        /// <summary>
        /// The board at address 1. Its Id sets the relay count in GetDeviceType and in
        /// ExtractReleOutputs, and whether the device is Pharma.
        /// </summary>
        public BoardInfos ControllerBoardInfos
        {
            get { return Boards.FirstOrDefault(x => x.Address == 1) ?? defaultBoardInfos; }
        }
        /// <summary>
        /// Only for a Pharma device: the board at address 3 whose Id is the pharma controller,
        /// otherwise null.
        /// </summary>
        public BoardInfos SecondaryControllerBoardInfos
        {
            get
            {
                if (DeviceType == DeviceType.Pharma)
                    return Boards.FirstOrDefault(x => x.Address == 3 && x.Id == (int)BoardType.PharmaController);
                else
                    return null;
            }
        }
        /// <summary>
        /// True only while DeviceType is Pharma and a pharma controller sits at address 3.
        /// </summary>
        public bool HasSecondaryControllerBoard
        {
            get { return SecondaryControllerBoardInfos != null; }
        }

        /// <summary>
        /// Filled by Setup with the .CTA names from GetConfigurationFiles; becomes null when that
        /// listing fails.
        /// </summary>
        public List<string> ConfigurationFileNames = new List<string>();

        /// <summary>
        /// Per-controller pharma monitor-probe state. Enabled comes from bit 0 of RSS in
        /// GetDeviceType. Faulted comes from bit 4 of FAULTS_CTR and is refreshed on every realtime
        /// update. Each private setter also notifies the combined property built from both flags.
        /// </summary>
        private bool _pharmaHasPrimaryMonitorProbeEnabled = false;
        public bool PharmaHasPrimaryMonitorProbeEnabled
        {
            get
            {
                return _pharmaHasPrimaryMonitorProbeEnabled;
            }
            private set
            {
                // The combined flag uses this one, so it is refreshed as well.
                SetProperty(ref _pharmaHasPrimaryMonitorProbeEnabled, value);
                OnPropertyChanged(nameof(PharmaHasPrimaryMonitorProbe));
            }
        }

        /// <summary>
        /// Secondary-controller counterpart of the enabled flag; it stays false unless a secondary
        /// pharma controller was read.
        /// </summary>
        private bool _pharmaHasSecondaryMonitorProbeEnabled = false;
        public bool PharmaHasSecondaryMonitorProbeEnabled
        {
            get
            {
                return _pharmaHasSecondaryMonitorProbeEnabled;
            }
            private set
            {
                SetProperty(ref _pharmaHasSecondaryMonitorProbeEnabled, value);
                OnPropertyChanged(nameof(PharmaHasSecondaryMonitorProbe));
            }
        }

        /// <summary>
        /// Primary-controller monitor-probe fault, rewritten from the address-1 realtime data on
        /// each update.
        /// </summary>
        private bool _pharmaHasPrimaryMonitorProbeFaulted = false;
        public bool PharmaHasPrimaryMonitorProbeFaulted
        {
            get
            {
                return _pharmaHasPrimaryMonitorProbeFaulted;
            }
            private set
            {
                SetProperty(ref _pharmaHasPrimaryMonitorProbeFaulted, value);
                OnPropertyChanged(nameof(PharmaHasPrimaryMonitorProbe));
            }
        }

        /// <summary>
        /// Secondary-controller monitor-probe fault, rewritten only when the twin configuration
        /// reads the address-3 board.
        /// </summary>
        private bool _pharmaHasSecondaryMonitorProbeFaulted = false;
        public bool PharmaHasSecondaryMonitorProbeFaulted
        {
            get
            {
                return _pharmaHasSecondaryMonitorProbeFaulted;
            }
            private set
            {
                SetProperty(ref _pharmaHasSecondaryMonitorProbeFaulted, value);
                OnPropertyChanged(nameof(PharmaHasSecondaryMonitorProbe));
            }
        }

        /// <summary>
        /// A monitor probe counts as usable only while it is enabled and not faulted. When usable,
        /// its S5_PTX_MON reading replaces the thermostat probe as the main value.
        /// </summary>
        public bool PharmaHasPrimaryMonitorProbe
        {
            get
            {
                return PharmaHasPrimaryMonitorProbeEnabled && !PharmaHasPrimaryMonitorProbeFaulted;
            }
        }

        /// <summary>
        /// Same rule for the secondary controller, used when the update falls back to the board at
        /// address 3.
        /// </summary>
        public bool PharmaHasSecondaryMonitorProbe
        {
            get
            {
                return PharmaHasSecondaryMonitorProbeEnabled && !PharmaHasSecondaryMonitorProbeFaulted;
            }
        }
        /// <summary>
        /// Bit 24 of FAULTS_CTR on the address-1 realtime data; a damaged primary makes the update
        /// fall back to the secondary board in twin configuration. No change notification is
        /// raised.
        /// </summary>
        public bool PharmaPrimaryBoardDamaged { get; private set; } = false;

        /// <summary>
        /// Read from the address-3 board only in twin configuration. When a non-twin update finds
        /// the primary healthy, it is set to false.
        /// </summary>
        public bool PharmaSecondaryBoardDamaged { get; private set; } = false;

        /// <summary>
        /// Result of AND-ing the RSS bit 2 flag of each controller read in GetDeviceType; it
        /// decides whether updates read the address-3 board.
        /// </summary>
        public bool PharmaIsTwinConfiguration { get; private set; } = false;

        /// <summary>
        /// Which probe each pharma controller regulates on. Unknown until GetDeviceType decodes it,
        /// and NTC for non-pharma devices. While Unknown, the update leaves the main reading empty
        /// and GetRealtimeValues inserts no thermostat row for that board.
        /// </summary>
        public PharmaThermostatProbeSource PharmaPrimaryControllerThermostatProbeSource = PharmaThermostatProbeSource.Unknown;
        public PharmaThermostatProbeSource PharmaSecondaryControllerThermostatProbeSource = PharmaThermostatProbeSource.Unknown;

        /// <summary>
        /// Created when the type is first used; all static members read and write this one
        /// instance.
        /// </summary>
        static Device instance = new Device();
        public static Device Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Runs the connection-time refresh under a loading dialog. Each step depends on state left
        /// by the one before it.
        /// </summary>
        public static async Task Setup()
        {
            UserDialogs.Instance.ShowLoading("Updating device informations");
            // Log samples are cached per day and board address for the whole session; clearing
            // here stops samples cached for a previously connected device being returned.
            CachedLogSamplesOfDay.Clear();

            // Must run first: it fills Boards and DeviceInfos (including CID), which GetDeviceType
            // and the firmware lookup read.
            await GetDeviceInfo(true, true);
            // Loads the log field layout; without it every log decoder returns null or zero.
            await ReadLogConfigFile();
            // Must run before the value update, which branches on DeviceType and on the pharma
            // probe and twin flags set here.
            await GetDeviceType();
            await UpdateDeviceDateTimeAndColdRoomValues();

            // Null when the listing fails or the device is disconnected.
            Instance.ConfigurationFileNames = await GetConfigurationFiles();

            UserDialogs.Instance.HideLoading();
        }
        /// <summary>
        /// Re-runs only type detection, for example after parameters have changed, without
        /// rereading device info.
        /// </summary>
        public static async Task UpdateDeviceType()
        {
            UserDialogs.Instance.ShowLoading("Updating device informations");

            await GetDeviceType();

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Looks up the parameters RL1 to RL{relayCount} by name, ignoring case, and returns true
        /// as soon as one holds either code. Missing relay parameters are skipped, and the float
        /// value is cast to uint before comparing. For example, with relayCount 6 and RL3 holding
        /// 39, a call with codes 39 and 40 returns true.
        /// </summary>
        private static bool IsRelayActiveForDeviceType(List<ParameterItem> parameters, int relayCount, int valueA, int valueB)
        {
            for (int i = 1; i <= relayCount; ++i)
            {
                ParameterItem relayParam = parameters.FirstOrDefault(x => x.Name.Equals(string.Format("RL{0}", i), StringComparison.InvariantCultureIgnoreCase));
                if (relayParam != null)
                {
                    if ((uint)relayParam.Value == valueA || (uint)relayParam.Value == valueB)
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Both HRH and HRL must exist; the result is true when either limit is above zero. For
        /// example HRH 0 and HRL 30 gives true, and a missing HRL gives false.
        /// </summary>
        private static bool CanSetRhValue(List<ParameterItem> parameters)
        {
            ParameterItem MaxRhParam = parameters.FirstOrDefault(x => x.Name.Equals("HRH", StringComparison.InvariantCultureIgnoreCase));
            ParameterItem MinRhParam = parameters.FirstOrDefault(x => x.Name.Equals("HRL", StringComparison.InvariantCultureIgnoreCase));
            if (MaxRhParam == null || MinRhParam == null)
                return false;

            return MaxRhParam.Value > 0 || MinRhParam.Value > 0;
        }
        /// <summary>
        /// Tests bit 4 of FAULTS_CTR, the same bit EvaluateFaults logs as MONITOR PROBE. A null
        /// list or a missing row counts as not faulted.
        /// </summary>
        private static bool PharmaMonitorFaulted(List<RealtimeItem> realtimes)
        {
            // FAULTS_CTR is a hidden row, so this list only contains it when it came from
            // GetRealtimeValues with ignoreInvisibleFlag set, as GetDeviceType does.
            RealtimeItem faultsItem = realtimes?.FirstOrDefault(x => x.Key.Equals("FAULTS_CTR", StringComparison.InvariantCultureIgnoreCase));
            if (faultsItem == null)
                return false;

            return CheckSingleBit((uint)faultsItem.MainValue, 0b0000_0000_0000_0000_0000_0000_0001_0000);
        }
        /// <summary>
        /// Same test on a raw realtime response, used by the periodic update; a null, empty or
        /// row-less response counts as not faulted.
        /// </summary>
        private static bool PharmaMonitorFaulted(RealtimeDataResponse realtimes)
        {
            if (realtimes == null || realtimes.Data == null || realtimes.Data.Count == 0)
                return false;

            RealtimeData faultsItem = realtimes.Data.FirstOrDefault(x => x.Name.Equals("FAULTS_CTR", StringComparison.InvariantCultureIgnoreCase));
            if (faultsItem == null)
                return false;

            return CheckSingleBit((uint)faultsItem.Value, 0b0000_0000_0000_0000_0000_0000_0001_0000);
        }
        /// <summary>
        /// Decodes one pharma controller's probe setup. All outputs get defaults first, so an early
        /// return leaves no monitor, no twin and an Unknown source. The fault flag is computed from
        /// the realtime list even when parameters are missing.
        /// </summary>
        private static void DecodePharmaBoardProbesType(List<ParameterItem> parameters, List<RealtimeItem> realtimes, out PharmaThermostatProbeSource thermostatProbeSource, out bool hasMonitorProbe, out bool isTwinConfiguration, out bool monitorProbeFaulted)
        {
            hasMonitorProbe = false;
            isTwinConfiguration = false;
            monitorProbeFaulted = PharmaMonitorFaulted(realtimes);
            thermostatProbeSource = PharmaThermostatProbeSource.Unknown;

            if (parameters == null || realtimes == null)
                return;

            ParameterItem rssParam = parameters.FirstOrDefault(x => x.Name == "RSS");
            ParameterItem is2Param = parameters.FirstOrDefault(x => x.Name == "IS2");
            if (rssParam == null || is2Param == null)
                return;

            uint rssValue = (uint)rssParam.Value;
            uint is2Value = (uint)is2Param.Value;

            // Bit 0 of RSS enables the monitor probe and bit 2 marks the twin configuration; for
            // example RSS 5 (binary 101) sets both.
            hasMonitorProbe = CheckSingleBit(rssValue, (uint)0b0000_0000_0000_0000_0000_0000_0000_0001);
            isTwinConfiguration = CheckSingleBit(rssValue, (uint)0b0000_0000_0000_0000_0000_0000_0000_0100);

            // Bit 6 of IS2 selects PT1000_T and anything else NTC; for example IS2 64 gives
            // PT1000_T and IS2 0 gives NTC.
            if (CheckSingleBit(is2Value, (uint)0b0000_0000_0000_0000_0000_0000_0100_0000))
                thermostatProbeSource = PharmaThermostatProbeSource.PT1000_T;
            else
                thermostatProbeSource = PharmaThermostatProbeSource.NTC;
        }
        /// <summary>
        /// Classifies the device and fills the type-dependent flags. Pharma reads parameters and
        /// realtime data from each pharma controller. Other devices read only address-1 parameters
        /// and walk a fixed decision chain over their bit fields.
        /// </summary>
        private static async Task GetDeviceType()
        {
            // Reset first, so a failed parameter read below leaves the type Unknown instead of a
            // stale value.
            Instance.DeviceType = DeviceType.Unknown;

            // DeviceType was just reset to Unknown, so HasSecondaryControllerBoard is false at
            // this point and only the address-1 board decides. The address-3 board is found only
            // after the type becomes Pharma below.
            if (Instance.ControllerBoardInfos.Id == (int)BoardType.PharmaController || (Instance.HasSecondaryControllerBoard && Instance.SecondaryControllerBoardInfos.Id == (int)BoardType.PharmaController))
            {
                Instance.DeviceType = DeviceType.Pharma;

                PharmaThermostatProbeSource pharmaPrimaryControllerThermostatProbeSource = PharmaThermostatProbeSource.Unknown;
                PharmaThermostatProbeSource pharmaSecondaryControllerThermostatProbeSource = PharmaThermostatProbeSource.Unknown;
                bool pharmaHasPrimaryMonitorProbe = false;
                bool pharmaHasSecondaryMonitorProbe = false;
                // Starts true so that the AND below keeps the primary's flag when there is no
                // secondary board. For example primary true and secondary false gives false.
                bool pharmaIsTwinConfiguration = true;
                bool pharmaPrimaryMonitorProbeFaulted = false;
                bool pharmaSecondaryMonitorProbeFaulted = false;

                // Evaluate primary controller
                List<ParameterItem> primaryControllerParameters = await Device.GetParameters(false, 1);
                // Hidden rows are kept so that FAULTS_CTR is present for the fault test.
                // GetParameters and GetRealtimeValues alert on failure and return null, which the
                // decoder turns into defaults.
                List<RealtimeItem> primaryControllerRealtime = await Device.GetRealtimeValues(true, 1, true);
                DecodePharmaBoardProbesType(primaryControllerParameters, primaryControllerRealtime, out pharmaPrimaryControllerThermostatProbeSource,
                    out pharmaHasPrimaryMonitorProbe, out bool primaryIsTwinConfiguration, out pharmaPrimaryMonitorProbeFaulted);
                pharmaIsTwinConfiguration &= primaryIsTwinConfiguration;

                // Evaluate secondary controller
                if (Instance.HasSecondaryControllerBoard)
                {
                    // The address-3 controller is read only after DeviceType is Pharma, because
                    // HasSecondaryControllerBoard depends on that.
                    List<ParameterItem> secondaryControllerParameters = await Device.GetParameters(false, 3);
                    List<RealtimeItem> secondaryControllerRealtime = await Device.GetRealtimeValues(true, 3, true);
                    DecodePharmaBoardProbesType(secondaryControllerParameters, secondaryControllerRealtime, out pharmaSecondaryControllerThermostatProbeSource,
                        out pharmaHasSecondaryMonitorProbe, out bool secondaryIsTwinConfiguration, out pharmaSecondaryMonitorProbeFaulted);
                    pharmaIsTwinConfiguration &= secondaryIsTwinConfiguration;
                }

                // Set results
                Instance.PharmaPrimaryControllerThermostatProbeSource = pharmaPrimaryControllerThermostatProbeSource;
                Instance.PharmaSecondaryControllerThermostatProbeSource = pharmaSecondaryControllerThermostatProbeSource;
                Instance.PharmaHasPrimaryMonitorProbeEnabled = pharmaHasPrimaryMonitorProbe;
                Instance.PharmaHasPrimaryMonitorProbeFaulted = pharmaPrimaryMonitorProbeFaulted;
                Instance.PharmaHasSecondaryMonitorProbeEnabled = pharmaHasSecondaryMonitorProbe;
                Instance.PharmaHasSecondaryMonitorProbeFaulted = pharmaSecondaryMonitorProbeFaulted;
                Instance.PharmaIsTwinConfiguration = pharmaIsTwinConfiguration;
            }
            else
            {
                // Non-pharma devices get NTC sources and cleared pharma flags, so later
                // pharma-only checks see a consistent non-twin, monitor-free state.
                Instance.PharmaPrimaryControllerThermostatProbeSource = PharmaThermostatProbeSource.NTC;
                Instance.PharmaSecondaryControllerThermostatProbeSource = PharmaThermostatProbeSource.NTC;
                Instance.PharmaHasPrimaryMonitorProbeEnabled = false;
                Instance.PharmaHasPrimaryMonitorProbeFaulted = false;
                Instance.PharmaHasSecondaryMonitorProbeEnabled = false;
                Instance.PharmaHasSecondaryMonitorProbeFaulted = false;
                Instance.PharmaIsTwinConfiguration = false;

                // Without parameters the type stays Unknown; GetParameters has already shown its
                // own warning.
                List<ParameterItem> parameters = await Device.GetParameters(false, 1);

                if (parameters == null)
                    return;

                // Any exception is swallowed, leaving whatever type and inverter flag were set
                // before it.
                try
                {
                    ParameterItem IS1 = parameters.FirstOrDefault(x => x.Name.Equals("IS1", StringComparison.InvariantCultureIgnoreCase));
                    ParameterItem IS2 = parameters.FirstOrDefault(x => x.Name.Equals("IS2", StringComparison.InvariantCultureIgnoreCase));
                    ParameterItem OS1 = parameters.FirstOrDefault(x => x.Name.Equals("OS1", StringComparison.InvariantCultureIgnoreCase));
                    ParameterItem energyMeterBt = parameters.FirstOrDefault(x => x.Name.Equals("HH2", StringComparison.InvariantCultureIgnoreCase));
                    ParameterItem energyMeterCcm = parameters.FirstOrDefault(x => x.Name.Equals("HC2", StringComparison.InvariantCultureIgnoreCase));

                    // Find device type based on active inputs and relays

                    if (IS2 != null && IS1 != null)
                    {
                        // Relay count by controller board: ControllerBt gives 4,
                        // Controller2Outputs gives 5, and any other board gives 6.
                        // ExtractReleOutputs applies the same rule.
                        int enabledRelaysCount = 4;
                        if (Instance.ControllerBoardInfos.Id != (int)BoardType.ControllerBt)
                            enabledRelaysCount += 1;
                        if (Instance.ControllerBoardInfos.Id != (int)BoardType.ControllerBt && Instance.ControllerBoardInfos.Id != (int)BoardType.Controller2Outputs)
                            enabledRelaysCount += 1;

                        // IS2 is read as the inputs word and IS1 as the outputs word; their bits
                        // feed the decision chain below.
                        uint inputsValue = (uint)IS2.Value;
                        uint outputsValue = (uint)IS1.Value;
                        // OS1 and the two energy-meter parameters are optional; when they are
                        // missing they count as 0.
                        uint optionValue = 0;
                        float energyMeterBtValue = 0;
                        float energyMeterCcmValue = 0;

                        if (OS1 != null)
                            optionValue = (uint)OS1.Value;

                        if (energyMeterBt != null)
                            energyMeterBtValue = energyMeterBt.Value;

                        if (energyMeterCcm != null)
                            energyMeterCcmValue = energyMeterCcm.Value;

                        // Mask 4 tests bit 2 of the IS1 word.
                        bool hasAlarmInputs = CheckSingleBit(outputsValue, 4);
                        // Bits 4, 5, 9 and 10 of the IS2 word feed the four flags below.
                        bool hasParam1 = CheckSingleBit(inputsValue, (uint)0b0000_0000_0000_0000_0000_0000_0001_0000);
                        bool hasMonitor = CheckSingleBit(inputsValue, (uint)0b0000_0000_0000_0000_0000_0000_0010_0000);
                        bool hasAdd = CheckSingleBit(inputsValue, (uint)0b0000_0000_0000_0000_0000_0010_0000_0000);
                        bool hasOpt = CheckSingleBit(inputsValue, (uint)0b0000_0000_0000_0000_0000_0100_0000_0000);
                        // Relay codes 37 or 38 on any enabled relay set hasForcedRelays, and 39 or
                        // 40 set hasBacchusMultiButtons.
                        bool hasForcedRelays = IsRelayActiveForDeviceType(parameters, enabledRelaysCount, 37, 38);
                        bool hasBacchusMultiButtons = IsRelayActiveForDeviceType(parameters, enabledRelaysCount, 39, 40);
                        bool canSetRh = CanSetRhValue(parameters);
                        // Mask 64 tests bit 6 of OS1.
                        bool hasTwinUnitOption = CheckSingleBit(optionValue, 64);

                        // The first matching condition wins, so the order of this chain is part of
                        // the rules. A monitor input always means Clima, whatever else is set. For
                        // example, the multi-buttons code with the twin-unit option and the IS2
                        // bit 9 flag gives Bacchus_Multi_S2.
                        if (hasMonitor)
                            Instance.DeviceType = canSetRh ? DeviceType.Clima_SetRh : DeviceType.Clima_NoSetRh;
                        else if (hasBacchusMultiButtons && !hasTwinUnitOption && hasAdd)
                            Instance.DeviceType = DeviceType.Bacchus_Mono_S2;
                        else if (hasBacchusMultiButtons && !hasTwinUnitOption && hasOpt)
                            Instance.DeviceType = DeviceType.Bacchus_Mono_S3;
                        else if (hasBacchusMultiButtons && hasTwinUnitOption && hasAdd)
                            Instance.DeviceType = DeviceType.Bacchus_Multi_S2;
                        else if (hasBacchusMultiButtons && hasTwinUnitOption && hasOpt)
                            Instance.DeviceType = DeviceType.Bacchus_Multi_S3;
                        else if (hasAdd && hasForcedRelays && energyMeterBtValue + energyMeterCcmValue > 0)
                            Instance.DeviceType = DeviceType.TavolaCalda_TermostatoSecondaZona_S2;
                        else if (hasAdd && Math.Abs(energyMeterBtValue + energyMeterCcmValue) < 0.01f)
                            Instance.DeviceType = DeviceType.TavolaCalda_MonitorSecondaZona_S2;
                        else if (hasOpt && hasForcedRelays && energyMeterBtValue + energyMeterCcmValue > 0)
                            Instance.DeviceType = DeviceType.TavolaCalda_TermostatoSecondaZona_S3;
                        else if (hasOpt && Math.Abs(energyMeterBtValue + energyMeterCcmValue) < 0.01f)
                            Instance.DeviceType = DeviceType.TavolaCalda_MonitorSecondaZona_S3;
                        else if (hasAlarmInputs && hasParam1)
                            Instance.DeviceType = DeviceType.Monotemperatura_DoppioEvaporatore;
                        else
                            Instance.DeviceType = DeviceType.Monotemperatura;
                    }

                    // Checked even when IS1 or IS2 is missing; bit 0 of VSC marks an inverter
                    // compressor.
                    ParameterItem VSC = parameters.FirstOrDefault(x => x.Name.Equals("VSC", StringComparison.InvariantCultureIgnoreCase));
                    if (VSC != null)
                    {
                        uint optionsValue = (uint)VSC.Value;
                        Instance.HasInverterCompressor = CheckSingleBit(optionsValue, 1);
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// A STA_START status never counts as an error. A STA_DISCONNECTED status with no external
        /// SSID and no password stored is not an error either. Otherwise the result is whether the
        /// device reports no network connection.
        /// </summary>
        private static bool HasWifiConnectionError()
        {
            if (!string.IsNullOrWhiteSpace(Instance.DeviceInfos.CloudConnectionStatus) && Instance.DeviceInfos.CloudConnectionStatus.Equals("STA_START", StringComparison.InvariantCultureIgnoreCase))
                return false;

            if (!string.IsNullOrWhiteSpace(Instance.DeviceInfos.CloudConnectionStatus) && Instance.DeviceInfos.CloudConnectionStatus.Equals("STA_DISCONNECTED", StringComparison.InvariantCultureIgnoreCase)
                && string.IsNullOrWhiteSpace(Instance.DeviceInfos.ExternalSSID) && string.IsNullOrWhiteSpace(Instance.DeviceInfos.ExternalPassword))
                return false;

            return !Instance.DeviceInfos.IsConnectedToNetwork;
        }
        /// <summary>
        /// Reads device info, and optionally display parameters, then rebuilds DeviceInfos, Boards
        /// and the firmware-update flags. When the info or the board list is empty, the previous
        /// object or list is kept and a warning is shown only if showErrorMessages is true.
        /// </summary>
        public static async Task GetDeviceInfo(bool showErrorMessages = true, bool checkAlsoParameters = true)
        {
            var infosResponse = await TCPClient.Instance.GetDeviceInfo();
            // Passing false for checkAlsoParameters skips this read, as the Wi-Fi polling loop
            // does. GetDisplayParameters shows its own warning on failure whatever
            // showErrorMessages says.
            var displayParams = checkAlsoParameters ? await GetDisplayParameters(false) : null;

            if (infosResponse != null && infosResponse.Data != null && infosResponse.Data.Count > 0)
            {
                // Shared by both TryParse calls; each parsed value is copied out before the next
                // parse overwrites it.
                int value = 0;

                // The constructor builds the object from the response data; the display-parameter
                // values below are then written onto the new object.
                Instance.DeviceInfos = new DeviceInfos(infosResponse.Data);

                if (displayParams != null)
                {
                    // TDR is stored as the raw display-parameter string.
                    var progDateTime = displayParams.FirstOrDefault(i => i.Name.Equals("TDR", StringComparison.InvariantCultureIgnoreCase));
                    if (progDateTime != null)
                        Instance.DeviceInfos.ProgrammingDateTime = progDateTime.Value;

                    var dealerId = displayParams.FirstOrDefault(i => i.Name.Equals("DID", StringComparison.InvariantCultureIgnoreCase));
                    // DID and CID are copied only when they parse as integers; otherwise the
                    // values set by the constructor stay.
                    if (dealerId != null && int.TryParse(dealerId.Value, out value))
                        Instance.DeviceInfos.DealerId = value;

                    var cid = displayParams.FirstOrDefault(i => i.Name.Equals("CID", StringComparison.InvariantCultureIgnoreCase));
                    if (cid != null && int.TryParse(cid.Value, out value))
                        Instance.DeviceInfos.CID = value;
                }

                // NameToDisplay is built from DeviceInfos but the DeviceInfos setter does not
                // notify it, so it is raised here.
                Instance.OnPropertyChanged(nameof(NameToDisplay));
            }
            else if (showErrorMessages)
                await UserDialogs.Instance.AlertAsync("Unable to get device infos", "Warning");

            // Both flags are cleared before recomputing, so a failed board read leaves them false
            // rather than stale.
            Instance.HasFirmwareUpdates = false;
            Instance.FirmwareUpdateIsBeta = false;

            if (infosResponse != null && infosResponse.Boards != null && infosResponse.Boards.Count > 0)
            {
                int newFirmwaresCount = 0;
                bool foundBeta = false;
                // The list is replaced first and then filled; the Add calls below raise no
                // notifications of their own.
                Instance.Boards = new List<BoardInfos>();
                foreach (var board in infosResponse.Boards)
                {
                    BoardInfos info = new BoardInfos(board);
                    Instance.Boards.Add(info);

                    // Betas are always included here, and the device CID is passed as the dealer
                    // id. Each board with a newer entry adds one to the count.
                    Firmware fwInfo = FindNewFirmwareEntry(info.Id, info.FirmwareVersion, Instance.DeviceInfos.CID, true);
                    if (fwInfo != null)
                    {
                        ++newFirmwaresCount;
                        // A single beta among the matches marks the whole update as beta.
                        foundBeta |= fwInfo.IsBeta;
                    }
                }

                Instance.HasFirmwareUpdates = newFirmwaresCount > 0;
                Instance.FirmwareUpdateIsBeta = foundBeta;
            }
            else if (showErrorMessages)
                await UserDialogs.Instance.AlertAsync("Unable to get device boards infos", "Warning");
        }
        /// <summary>
        /// Filters the cloud firmware catalogue for one board, keeps the highest revision among the
        /// matches, and prefers a beta at that revision when betas are allowed. Entries without a
        /// dealer id match any dealer. Returns null when the catalogue is empty or nothing matches.
        /// </summary>
        public static Firmware FindNewFirmwareEntry(int boardId, int currentBoardRevision, int dealerId, bool betaEnabled)
        {
            if (CloudDataStore.Instance.Firmwares == null || CloudDataStore.Instance.Firmwares.Count == 0)
                return null;

            List<Firmware> allFirmwares = CloudDataStore.Instance.Firmwares;

            // With betas enabled, an entry must have a revision above the current one. With betas
            // disabled, only non-beta entries are kept, and the shown filter has no revision test.
            var matches = (betaEnabled ? allFirmwares.Where(x => x.BoardID == boardId && x.Revision > currentBoardRevision && (!x.DealerId.HasValue || x.DealerId.Value == dealerId)).ToList() : allFirmwares.Where(x => x.BoardID == boardId && !x.IsBeta && (!x.DealerId.HasValue || x.DealerId.Value == dealerId)).ToList());
            if (matches != null && matches.Count > 0)
            {
                // Find most recent versions
                int mostRecentFirmwareVersion = matches.Max(x => x.Revision);
                List<Firmware> mostRecentFirmwareVersionMatches = matches.Where(x => x.Revision == mostRecentFirmwareVersion).ToList();

                // Find most recent matching firmware
                Firmware fwStable = mostRecentFirmwareVersionMatches.FirstOrDefault(x => !x.IsBeta);
                Firmware fwBeta = mostRecentFirmwareVersionMatches.FirstOrDefault(x => x.IsBeta);

                // The stable entry is the fallback, so with betas enabled a revision that has only
                // a stable entry still returns it.
                if (betaEnabled && fwBeta != null)
                    return fwBeta;
                else if (fwStable != null)
                    return fwStable;
            }

            return null;
        }
        /// <summary>
        /// Delegates straight to TCPClient; nothing in this class changes.
        /// </summary>
        public static bool ConnectedToPotentialFlexWifi()
        {
            return TCPClient.Instance.ConnectedToPotentialFlexWifi();
        }
        /// <summary>
        /// Probes the connection and stores the result in IsConnected. On failure it also clears
        /// the readings, date, info and boards, so bound views show their placeholders.
        /// </summary>
        public static async Task<bool> CheckDeviceConnection(bool showLoading = true)
        {
            if (showLoading)
            {
                UserDialogs.Instance.ShowLoading("Checking device connection");
                // The short delays after dialog calls throughout this class give the dialog a
                // moment before the next awaited network call.
                await Task.Delay(100);
            }
            Instance.IsConnected = await TCPClient.Instance.CheckDeviceConnection();
            if (showLoading)
                UserDialogs.Instance.HideLoading();

            // The units are cleared along with the values, so the built strings go back to "--"
            // and the date string to "-".
            if (!Instance.IsConnected)
            {
                Instance.DeviceDateTime = null;
                Instance.ColdRoomMainValue = null;
                Instance.ColdRoomMainValueUnitMeasureString = "";
                Instance.ColdRoomSecondaryValue = null;
                Instance.ColdRoomSecondaryValueUnitMeasureString = "";
                Instance.DeviceInfos = new DeviceInfos();
                Instance.Boards = new List<BoardInfos>();
            }

            return Instance.IsConnected;
        }
        /// <summary>
        /// Refreshes only the network status fields by updating the existing DeviceInfos; an empty
        /// response changes nothing.
        /// </summary>
        public static async Task UpdateWifiConnectionStatus()
        {
            DeviceInfoResponse infosResponse = await TCPClient.Instance.GetDeviceInfo();
            if (infosResponse != null && infosResponse.Data != null && infosResponse.Data.Count > 0)
                Instance.DeviceInfos.Update(infosResponse.Data);
        }
        /// <summary>
        /// Tests bit 24 of FAULTS_CTR, the bit EvaluateFaults logs as TWIN UNIT FAILURE. A null
        /// response or a missing row counts as not damaged.
        /// </summary>
        public static bool CheckIfBoardIsDamaged(RealtimeDataResponse realtimeData)
        {
            if (realtimeData == null)
                return false;

            RealtimeData faultsValue = realtimeData.Data.FirstOrDefault(x => x.Name == "FAULTS_CTR");
            if (faultsValue == null)
                return false;

            return CheckSingleBit((uint)faultsValue.Value, 0b0000_0001_0000_0000_0000_0000_0000_0000);
        }

        /// <summary>
        /// Periodic refresh from the address-1 realtime data: on/off state, device clock, main and
        /// second readings, and the active-event flag. Pharma devices also read address 3 in twin
        /// configuration. Any exception is shown as an alert with the full exception text.
        /// </summary>
        public static async Task UpdateDeviceDateTimeAndColdRoomValues()
        {
            if (!Instance.IsConnected)
                return;

            try
            {
                var response = await TCPClient.Instance.GetRealtimeValues(1);
                // An empty response clears the readings and the date, but leaves IsOn and
                // HasActiveEvents at their previous values.
                if (response == null || response.Data == null || response.Data.Count <= 0)
                {
                    Instance.DeviceDateTime = null;
                    Instance.ColdRoomMainValue = null;
                    Instance.ColdRoomMainValueUnitMeasureString = "";
                    Instance.ColdRoomSecondaryValue = null;
                    Instance.ColdRoomSecondaryValueUnitMeasureString = "";
                    return;
                }

                RealtimeData deviceOnData = response.Data.FirstOrDefault(x => x.Name.Equals("DVS_CTR", StringComparison.InvariantCultureIgnoreCase));
                // A missing DVS_CTR row counts as on.
                Instance.IsOn = deviceOnData == null || ((int)deviceOnData.Value != (int)DeviceState.Off);

                int year, month, day, hour, min;
                RealtimeData yearValue = response.Data.FirstOrDefault(x => x.Name == "YEAR");
                RealtimeData monthValue = response.Data.FirstOrDefault(x => x.Name == "MONTH");
                RealtimeData dayValue = response.Data.FirstOrDefault(x => x.Name == "DAY");
                RealtimeData hourValue = response.Data.FirstOrDefault(x => x.Name == "HOUR");
                RealtimeData minValue = response.Data.FirstOrDefault(x => x.Name == "MIN");
                // The date needs all five fields; seconds are always set to zero.
                if (yearValue != null && monthValue != null && dayValue != null && hourValue != null && minValue != null)
                {
                    year = (int)yearValue.Value;
                    month = (int)monthValue.Value;
                    day = (int)dayValue.Value;
                    hour = (int)hourValue.Value;
                    min = (int)minValue.Value;

                    try
                    {
                        // Out-of-range fields, such as month 13, make the constructor throw, and
                        // the date becomes unknown instead.
                        Instance.DeviceDateTime = new DateTime(year, month, day, hour, min, 0);
                    }
                    catch (Exception)
                    {
                        Instance.DeviceDateTime = null;
                    }
                }
                else
                    Instance.DeviceDateTime = null;

                // Pharma shows a single reading, chosen from the healthy board and that board's
                // probe setup.
                if (Instance.DeviceType == DeviceType.Pharma)
                {
                    // Reset pharma values
                    Instance.ColdRoomSecondaryValue = null;
                    Instance.ColdRoomSecondaryValueUnitMeasureString = "";

                    // Check for active probe and board health
                    RealtimeDataResponse realtimeDataToUse = null;
                    bool hasMonitorToUse = false;
                    PharmaThermostatProbeSource pharmaProbeSourceToUse = PharmaThermostatProbeSource.Unknown;
                    RealtimeDataResponse controllerARealtimeData = response;
                    RealtimeDataResponse controllerBRealtimeData = null;

                    // Board A
                    Instance.PharmaPrimaryBoardDamaged = CheckIfBoardIsDamaged(controllerARealtimeData);
                    Instance.PharmaHasPrimaryMonitorProbeFaulted = PharmaMonitorFaulted(controllerARealtimeData);

                    // Only the twin configuration reads address 3. A null response there counts as
                    // not damaged and not faulted.
                    if (Instance.PharmaIsTwinConfiguration)
                    {
                        // Board B
                        controllerBRealtimeData = await TCPClient.Instance.GetRealtimeValues(3);
                        Instance.PharmaSecondaryBoardDamaged = false;
                        Instance.PharmaSecondaryBoardDamaged = CheckIfBoardIsDamaged(controllerBRealtimeData);
                        Instance.PharmaHasSecondaryMonitorProbeFaulted = PharmaMonitorFaulted(controllerBRealtimeData);

                        // Board A is preferred; board B is used only when A is damaged and B is
                        // not. When both are damaged nothing is chosen and the reading is cleared
                        // below.
                        if (!Instance.PharmaPrimaryBoardDamaged)
                        {
                            realtimeDataToUse = controllerARealtimeData;
                            hasMonitorToUse = Instance.PharmaHasPrimaryMonitorProbe;
                            pharmaProbeSourceToUse = Instance.PharmaPrimaryControllerThermostatProbeSource;
                        }
                        else if (!Instance.PharmaSecondaryBoardDamaged)
                        {
                            realtimeDataToUse = controllerBRealtimeData;
                            hasMonitorToUse = Instance.PharmaHasSecondaryMonitorProbe;
                            pharmaProbeSourceToUse = Instance.PharmaSecondaryControllerThermostatProbeSource;
                        }
                    }
                    else
                    {
                        // Without a twin, a damaged primary leaves nothing chosen, so the main
                        // reading is cleared.
                        if (!Instance.PharmaPrimaryBoardDamaged)
                        {
                            Instance.PharmaSecondaryBoardDamaged = false;
                            realtimeDataToUse = controllerARealtimeData;
                            hasMonitorToUse = Instance.PharmaHasPrimaryMonitorProbe;
                            pharmaProbeSourceToUse = Instance.PharmaPrimaryControllerThermostatProbeSource;
                        }
                    }

                    // An Unknown probe source, or no usable board, leaves the main reading empty.
                    if (realtimeDataToUse != null && pharmaProbeSourceToUse != PharmaThermostatProbeSource.Unknown)
                    {
                        RealtimeData ptMonValue = realtimeDataToUse.Data.FirstOrDefault(x => x.Name == "S5_PTX_MON");
                        RealtimeData ptThValue = realtimeDataToUse.Data.FirstOrDefault(x => x.Name == "S6_PTX_TH");
                        RealtimeData ntcValue = realtimeDataToUse.Data.FirstOrDefault(x => x.Name == "S1_NTC");
                        // A usable monitor probe wins and S5_PTX_MON is read. Otherwise a PT1000_T
                        // source reads S6_PTX_TH, and an NTC source reads S1_NTC.
                        RealtimeData valueToUse = (hasMonitorToUse ? ptMonValue : pharmaProbeSourceToUse == PharmaThermostatProbeSource.PT1000_T ? ptThValue : ntcValue);

                        // The PT mode goes with the monitor probe and the PT1000 thermostat probe,
                        // and NTC with the NTC probe; there is no second reading to saturate.
                        Instance.ColdRoomMainValueSaturationMode = (hasMonitorToUse || pharmaProbeSourceToUse == PharmaThermostatProbeSource.PT1000_T ? RealtimeSaturationMode.PT : RealtimeSaturationMode.NTC);
                        Instance.ColdRoomSecondaryValueSaturationMode = RealtimeSaturationMode.None;

                        if (valueToUse != null)
                        {
                            float value = valueToUse.Value;
                            Instance.ColdRoomMainValue = value;
                            Instance.ColdRoomMainValueUnitMeasureString = valueToUse.UnitMeasure;
                        }
                        else
                        {
                            Instance.ColdRoomMainValue = null;
                            Instance.ColdRoomMainValueUnitMeasureString = "";
                        }
                    }
                    else
                    {
                        Instance.ColdRoomMainValue = null;
                        Instance.ColdRoomMainValueUnitMeasureString = "";
                    }

                    // Get faults and alarms
                    RealtimeData acaFaultsValue = controllerARealtimeData.Data.FirstOrDefault(x => x.Name == "FAULTS_CTR");
                    RealtimeData acaAlarmsValue = controllerARealtimeData.Data.FirstOrDefault(x => x.Name == "ALARMS_CTR");
                    RealtimeData acbFaultsValue = (controllerBRealtimeData == null ? null : controllerBRealtimeData.Data.FirstOrDefault(x => x.Name == "FAULTS_CTR"));
                    RealtimeData acbAlarmsValue = (controllerBRealtimeData == null ? null : controllerBRealtimeData.Data.FirstOrDefault(x => x.Name == "ALARMS_CTR"));

                    // With no fault or alarm rows on either board there is nothing to report.
                    if (acaFaultsValue == null && acaAlarmsValue == null && acbFaultsValue == null && acbAlarmsValue == null)
                        Instance.HasActiveEvents = false;
                    else
                    {
                        // Any non-zero fault or alarm word on either board marks events as active.
                        bool hasControllerAEvents = (acaFaultsValue != null && (int)acaFaultsValue.Value != 0) || (acaAlarmsValue != null && (int)acaAlarmsValue.Value != 0);
                        bool hasControllerBEvents = (acbFaultsValue != null && (int)acbFaultsValue.Value != 0) || (acbAlarmsValue != null && (int)acbAlarmsValue.Value != 0);

                        Instance.HasActiveEvents = hasControllerAEvents || hasControllerBEvents;
                    }
                }
                else
                {
                    // Standard method

                    // Base addresses for monitor probe
                    string coldRoomMainValueNameA = "S1_NTC";
                    // Stays empty unless a Bacchus mono type names its averaged probe below.
                    string coldRoomMainValueNameB = "";

                    // Base addresses for non monitor probes
                    string coldRoomSecondaryValueName = ""; // Evaporator
                    RealtimeSaturationMode mainValueSaturationMode = RealtimeSaturationMode.NTC;
                    RealtimeSaturationMode secondaryValueSaturationMode = RealtimeSaturationMode.None;

                    // Second-zone and Bacchus multi types show S2_NTC or S3_NTC as the second
                    // reading, the Bacchus mono types average S2 or S3 into the main reading, and
                    // Clima shows humidity. Other types keep no second source.
                    if (Instance.DeviceType == DeviceType.TavolaCalda_MonitorSecondaZona_S2 || Instance.DeviceType == DeviceType.TavolaCalda_TermostatoSecondaZona_S2 || Instance.DeviceType == DeviceType.Bacchus_Multi_S2)
                    {
                        coldRoomSecondaryValueName = "S2_NTC";
                        secondaryValueSaturationMode = RealtimeSaturationMode.NTC;
                    }
                    else if (Instance.DeviceType == DeviceType.TavolaCalda_MonitorSecondaZona_S3 || Instance.DeviceType == DeviceType.TavolaCalda_TermostatoSecondaZona_S3 || Instance.DeviceType == DeviceType.Bacchus_Multi_S3)
                    {
                        coldRoomSecondaryValueName = "S3_NTC";
                        secondaryValueSaturationMode = RealtimeSaturationMode.NTC;
                    }
                    else if (Instance.DeviceType == DeviceType.Bacchus_Mono_S2)
                        coldRoomMainValueNameB = "S2_NTC";
                    else if (Instance.DeviceType == DeviceType.Bacchus_Mono_S3)
                        coldRoomMainValueNameB = "S3_NTC";
                    else if (Instance.DeviceType == DeviceType.Clima_SetRh || Instance.DeviceType == DeviceType.Clima_NoSetRh)
                    {
                        // Clima types show the humidity row S4_RH as the second reading, with
                        // humidity saturation.
                        coldRoomSecondaryValueName = "S4_RH";
                        secondaryValueSaturationMode = RealtimeSaturationMode.Humidity;
                    }

                    // Set before the values, so the strings notified by the value setters use
                    // these modes.
                    Instance.ColdRoomMainValueSaturationMode = mainValueSaturationMode;
                    Instance.ColdRoomSecondaryValueSaturationMode = secondaryValueSaturationMode;

                    RealtimeData coldRoomMainValueA = response.Data.FirstOrDefault(x => x.Name == coldRoomMainValueNameA);
                    RealtimeData coldRoomMainValueB = response.Data.FirstOrDefault(x => x.Name == coldRoomMainValueNameB);
                    RealtimeData coldRoomSecondaryValue = response.Data.FirstOrDefault(x => x.Name == coldRoomSecondaryValueName);

                    // With only A found, the reading is A and its unit. With both found it is
                    // their mean with A's unit; for example 3.0 and 5.0 give 4.0. Without A it is
                    // null.
                    if (coldRoomMainValueA != null && coldRoomMainValueB == null)
                    {
                        try
                        {
                            float value = coldRoomMainValueA.Value;
                            Instance.ColdRoomMainValue = value;
                            Instance.ColdRoomMainValueUnitMeasureString = coldRoomMainValueA.UnitMeasure;
                        }
                        catch (Exception)
                        {
                            Instance.ColdRoomMainValue = null;
                        }
                    }
                    else if (coldRoomMainValueA != null && coldRoomMainValueB != null)
                    {
                        try
                        {
                            float valueA = coldRoomMainValueA.Value;
                            float valueB = coldRoomMainValueB.Value;
                            // Both probes are weighted equally.
                            Instance.ColdRoomMainValue = ((valueA + valueB) / 2);
                            Instance.ColdRoomMainValueUnitMeasureString = coldRoomMainValueA.UnitMeasure;
                        }
                        catch (Exception)
                        {
                            Instance.ColdRoomMainValue = null;
                        }
                    }
                    else
                    {
                        Instance.ColdRoomMainValue = null;
                    }

                    // The second reading is copied with its unit when its row is found, otherwise
                    // it becomes null.
                    if (coldRoomSecondaryValue != null)
                    {
                        try
                        {
                            float value = coldRoomSecondaryValue.Value;
                            Instance.ColdRoomSecondaryValue = value;
                            Instance.ColdRoomSecondaryValueUnitMeasureString = coldRoomSecondaryValue.UnitMeasure;
                        }
                        catch (Exception)
                        {
                            Instance.ColdRoomSecondaryValue = null;
                        }
                    }
                    else
                        Instance.ColdRoomSecondaryValue = null;

                    // A non-zero fault or alarm word sets the flag; with neither row present it is
                    // cleared.
                    RealtimeData faultsValue = response.Data.FirstOrDefault(x => x.Name == "FAULTS_CTR");
                    RealtimeData alarmsValue = response.Data.FirstOrDefault(x => x.Name == "ALARMS_CTR");
                    if (faultsValue == null && alarmsValue == null)
                        Instance.HasActiveEvents = false;
                    else
                    {
                        Instance.HasActiveEvents = (faultsValue != null && (int)faultsValue.Value != 0) || (alarmsValue != null && (int)alarmsValue.Value != 0);
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure inside the refresh ends here, and the alert shows the full
                // exception text.
                await UserDialogs.Instance.AlertAsync(e.ToString());
            }
        }

        /// <summary>
        /// Display rules for one realtime row name. A null DeviceTypesFilter means the row applies
        /// to every device type.
        /// </summary>
        private class RealtimeLocalInfo
        {
            public string Name { get; set; }
            public string Description { get; set; }
            public bool IsVisible { get; set; }
            public bool ShowDecimals { get; set; }
            public DeviceType? DeviceTypesFilter { get; set; }
            public RealtimeSaturationMode SaturationMode { get; set; } = RealtimeSaturationMode.None;
        }
        /// <summary>
        /// Lookups take the first entry whose name matches and whose filter is null or equals the
        /// current DeviceType, so rows that repeat a name per type supply type-specific labels. A
        /// name with no matching row, such as S1_NTC while the type is Unknown, is hidden and
        /// labelled "- UNKNOWN VALUE -".
        /// </summary>
        static List<RealtimeLocalInfo> RealtimeLocalInfos = new List<RealtimeLocalInfo>()
        {
            new RealtimeLocalInfo { Name = "DAY", Description = "", IsVisible = false, ShowDecimals = false },                 // ItemID: 0
            new RealtimeLocalInfo { Name = "MONTH", Description = "", IsVisible = false, ShowDecimals = false },               // ItemID: 1
            new RealtimeLocalInfo { Name = "YEAR", Description = "", IsVisible = false, ShowDecimals = false },                // ItemID: 2
            new RealtimeLocalInfo { Name = "HOUR", Description = "", IsVisible = false, ShowDecimals = false },                // ItemID: 3
            new RealtimeLocalInfo { Name = "MIN", Description = "", IsVisible = false, ShowDecimals = false },                 // ItemID: 4
            new RealtimeLocalInfo { Name = "SEC", Description = "", IsVisible = false, ShowDecimals = false },                 // ItemID: 5

            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_SetRh },                // ItemID: 6
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_NoSetRh },               // ItemID: 7
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura },                  // ItemID: 8
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura_DoppioEvaporatore },    // ItemID: 9
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S2 },    // ItemID: 10
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S3 },    // ItemID: 11
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S2 }, // ItemID: 12
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S3 }, // ItemID: 13
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S2 },                // ItemID: 14
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S3 },                // ItemID: 15
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S2 },               // ItemID: 16
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S3 },               // ItemID: 17
            new RealtimeLocalInfo { Name = "S1_NTC", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Pharma },                           // ItemID: 18

            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_SetRh },                         // ItemID: 19
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_NoSetRh },                        // ItemID: 20
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura },                           // ItemID: 21
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura_DoppioEvaporatore },             // ItemID: 22
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Monitor", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S2 },             // ItemID: 23
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S3 },            // ItemID: 24
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Thermostat 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S2 },       // ItemID: 25
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S3 },      // ItemID: 26
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S2 },                       // ItemID: 27
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "", IsVisible = false, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S3 },                                  // ItemID: 28
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Thermostat 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S2 },                      // ItemID: 29
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S3 },                      // ItemID: 30
            new RealtimeLocalInfo { Name = "S2_NTC", Description = "Evaporator", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Pharma },                               // ItemID: 31

            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_SetRh },                              // ItemID: 32
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Clima_NoSetRh },                             // ItemID: 33
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura },                                // ItemID: 34
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Evaporator 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Monotemperatura_DoppioEvaporatore },              // ItemID: 35
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S2 },             // ItemID: 36
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Monitor", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_MonitorSecondaZona_S3 },                 // ItemID: 37
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S2 },           // ItemID: 38
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Thermostat 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S3 },        // ItemID: 39
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "", IsVisible = false, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S2 },                                      // ItemID: 40
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S3 },                              // ItemID: 41
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S2 },                           // ItemID: 42
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Thermostat 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S3 },                           // ItemID: 43
            new RealtimeLocalInfo { Name = "S3_NTC", Description = "Condenser", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Pharma },                                      // ItemID: 44

            new RealtimeLocalInfo { Name = "S4_RH", Description = "Rh%", IsVisible = true, ShowDecimals = false, SaturationMode = RealtimeSaturationMode.Humidity, DeviceTypesFilter = DeviceType.Clima_SetRh },                // ItemID: 45
            new RealtimeLocalInfo { Name = "S4_RH", Description = "Rh%", IsVisible = true, ShowDecimals = false, SaturationMode = RealtimeSaturationMode.Humidity, DeviceTypesFilter = DeviceType.Clima_NoSetRh },               // ItemID: 46

            new RealtimeLocalInfo { Name = "S5_PTX_MON", Description = "Monitor", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.PT, DeviceTypesFilter = DeviceType.Pharma },               // ItemID: 47
            new RealtimeLocalInfo { Name = "S6_PTX_TH", Description = "Thermostat", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.PT, DeviceTypesFilter = DeviceType.Pharma },               // ItemID: 48

            new RealtimeLocalInfo { Name = "SET_SPU", Description = "Setpoint", IsVisible = true, ShowDecimals = true },           // ItemID: 49
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "Setpoint 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S2 },        // ItemID: 50
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "Setpoint 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.TavolaCalda_TermostatoSecondaZona_S3 },        // ItemID: 51
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "Setpoint 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S2 },                // ItemID: 52
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "Setpoint 2", IsVisible = true, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Multi_S3 },               // ItemID: 53
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "", IsVisible = false, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S2 },                          // ItemID: 54
            new RealtimeLocalInfo { Name = "SET_SP2", Description = "", IsVisible = false, ShowDecimals = true, SaturationMode = RealtimeSaturationMode.NTC, DeviceTypesFilter = DeviceType.Bacchus_Mono_S3 },                          // ItemID: 55
            new RealtimeLocalInfo { Name = "SET_OP", Description = "", IsVisible = false, ShowDecimals = false },                 // ItemID: 56
            new RealtimeLocalInfo { Name = "SET_RHU", Description = "Set Rh", IsVisible = true, ShowDecimals = false, DeviceTypesFilter = DeviceType.Clima_SetRh },             // ItemID: 57
            new RealtimeLocalInfo { Name = "HILIM_CTR", Description = "", IsVisible = false, ShowDecimals = false },              // ItemID: 58
            new RealtimeLocalInfo { Name = "LOLIM_CTR", Description = "", IsVisible = false, ShowDecimals = false },              // ItemID: 59
            new RealtimeLocalInfo { Name = "DIGIN_CTR", Description = "", IsVisible = false, ShowDecimals = false },              // ItemID: 60
            new RealtimeLocalInfo { Name = "DIGOUT_CTR", Description = "Relays", IsVisible = true, ShowDecimals = false },         // ItemID: 61
            new RealtimeLocalInfo { Name = "TBOARD", Description = "Board temp", IsVisible = true, ShowDecimals = true },          // ItemID: 62
            new RealtimeLocalInfo { Name = "VDC", Description = "Power supply", IsVisible = true, ShowDecimals = true },          // ItemID: 63
            new RealtimeLocalInfo { Name = "VSC_RPM", Description = "Compressor", IsVisible = true, ShowDecimals = false },       // ItemID: 64
            new RealtimeLocalInfo { Name = "ACTIONS", Description = "", IsVisible = false, ShowDecimals = false },                // ItemID: 65
            new RealtimeLocalInfo { Name = "ALARMS_CTR", Description = "", IsVisible = false, ShowDecimals = false },             // ItemID: 66
            new RealtimeLocalInfo { Name = "FAULTS_CTR", Description = "", IsVisible = false, ShowDecimals = false },             // ItemID: 67
            new RealtimeLocalInfo { Name = "WARNINGS_CTR", Description = "", IsVisible = false, ShowDecimals = false },           // ItemID: 68
            new RealtimeLocalInfo { Name = "EVL", Description = "", IsVisible = true, ShowDecimals = false },                     // ItemID: 69
            new RealtimeLocalInfo { Name = "EVH", Description = "", IsVisible = true, ShowDecimals = false },                     // ItemID: 70
            new RealtimeLocalInfo { Name = "DELTAT", Description = "Delta T", IsVisible = true, ShowDecimals = true },            // ItemID: 71
            new RealtimeLocalInfo { Name = "K1H", Description = "Compressor 1h", IsVisible = true, ShowDecimals = false },        // ItemID: 72
            new RealtimeLocalInfo { Name = "TON", Description = "Compressor On", IsVisible = true, ShowDecimals = false },         // ItemID: 73
            new RealtimeLocalInfo { Name = "TOFF", Description = "Compressor Off", IsVisible = true, ShowDecimals = false },        // ItemID: 74
            new RealtimeLocalInfo { Name = "K_LIFE", Description = "", IsVisible = false, ShowDecimals = false },                  // ItemID: 75
            new RealtimeLocalInfo { Name = "LIGHT_ST", Description = "", IsVisible = false, ShowDecimals = false },                // ItemID: 76
            new RealtimeLocalInfo { Name = "_TUNING_", Description = "Tuning", IsVisible = true, ShowDecimals = true },            // ItemID: 77
            new RealtimeLocalInfo { Name = "BATT_PERC", Description = "Battery", IsVisible = true, ShowDecimals = false },         // ItemID: 78
        };

        /// <summary>
        /// Downloaded log samples, keyed by day and then by board address. Today is never stored
        /// here, and Setup clears the cache.
        /// </summary>
        private static Dictionary<DateTime, Dictionary<int, LogFileEncodedSamples>> CachedLogSamplesOfDay = new Dictionary<DateTime, Dictionary<int, LogFileEncodedSamples>>();

        /// <summary>
        /// Name comparison ignores case, and the filter is compared with the type current at call
        /// time. For example, S4_RH on a Monotemperatura device finds no row.
        /// </summary>
        private RealtimeLocalInfo FindRealtimeLocalInfo(string name)
        {
            return RealtimeLocalInfos.FirstOrDefault(x => x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase) && (!x.DeviceTypesFilter.HasValue || x.DeviceTypesFilter.Value == Instance.DeviceType));
        }

        /// <summary>
        /// Falls back to "- UNKNOWN VALUE -" when no row matches.
        /// </summary>
        private string FindRealtimeDescription(string name)
        {
            RealtimeLocalInfo info = FindRealtimeLocalInfo(name);
            if (info == null)
                return "- UNKNOWN VALUE -";
            else
                return info.Description;
        }
        /// <summary>
        /// Rows with no match are shown without decimals.
        /// </summary>
        private bool FindRealtimeShowDecimals(string name)
        {
            RealtimeLocalInfo info = FindRealtimeLocalInfo(name);
            if (info == null)
                return false;
            else
                return info.ShowDecimals;
        }
        /// <summary>
        /// Rows with no match are treated as hidden, so GetRealtimeValues drops them unless asked
        /// to ignore visibility.
        /// </summary>
        private bool FindRealtimeIsVisible(string name)
        {
            RealtimeLocalInfo info = FindRealtimeLocalInfo(name);
            if (info == null)
                return false;
            else
                return info.IsVisible;
        }
        /// <summary>
        /// Rows with no match get no saturation.
        /// </summary>
        private RealtimeSaturationMode FindRealtimeDataSaturationMode(string name)
        {
            RealtimeLocalInfo info = FindRealtimeLocalInfo(name);
            if (info == null)
                return RealtimeSaturationMode.None;
            else
                return info.SaturationMode;
        }
        /// <summary>
        /// Builds the display list from one board's realtime data. It drops hidden rows unless told
        /// not to, merges EVH and EVL into one tuning row, rescales VDC, averages the Bacchus mono
        /// probe pair, and places the pharma thermostat rows at the top. Returns null, after a
        /// warning, when disconnected or the response is empty.
        /// </summary>
        public static async Task<List<RealtimeItem>> GetRealtimeValues(bool ignoreInvisibleFlag = false, int boardAddress = 1, bool showBothPharmaThermostat = false)
        {
            if (!Instance.IsConnected)
                return null;

            var response = await TCPClient.Instance.GetRealtimeValues(boardAddress);
            if (response == null || response.Data == null || response.Data.Count <= 0)
            {
                await UserDialogs.Instance.AlertAsync("Unable to get realtime data", "Warning");
                return null;
            }
            else
            {
                RealtimeItem airItem = null;
                RealtimeItem airPtItem = null;
                List<RealtimeItem> displayValues = new List<RealtimeItem>();
                foreach (var row in response.Data)
                {
                    // With ignoreInvisibleFlag set, hidden rows such as FAULTS_CTR are kept, as
                    // the fault tests in GetDeviceType need.
                    if (!ignoreInvisibleFlag && !Instance.FindRealtimeIsVisible(row.Name))
                        continue;

                    float rowValue = row.Value;

                    // With an inverter compressor, VSC_RPM is shown and K1H hidden; without one it
                    // is the other way round.
                    if (row.Name.Equals("VSC_RPM", StringComparison.InvariantCultureIgnoreCase) && !Instance.HasInverterCompressor)
                        continue;
                    if (row.Name.Equals("K1H", StringComparison.InvariantCultureIgnoreCase) && Instance.HasInverterCompressor)  // Replace compressor ON hours with inverter working hours
                        continue;

                    // EVH and EVL share one _TUNING_ item, created where the first of them
                    // appears; EVH fills its main value and EVL its second value. The unit comes
                    // from whichever of the two comes first.
                    if (row.Name.Equals("EVH", StringComparison.InvariantCultureIgnoreCase) || row.Name.Equals("EVL", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var item = displayValues.FirstOrDefault(i => i.Key == "_TUNING_");
                        if (item == null)
                        {
                            displayValues.Add(new RealtimeItem()
                            {
                                Key = "_TUNING_",
                                Description = Instance.FindRealtimeDescription("_TUNING_"),
                                UnitMeasureDescription = row.UnitMeasure,
                                ShowDecimals = Instance.FindRealtimeShowDecimals("_TUNING_"),
                            });
                            item = displayValues.FirstOrDefault(i => i.Key == "_TUNING_");
                        }

                        if (row.Name.Equals("EVH", StringComparison.InvariantCultureIgnoreCase))
                            item.MainValue = rowValue;
                        else
                            item.SecondaryValue = rowValue;
                    }
                    else
                    {
                        string uoM = row.UnitMeasure;
                        // Divided by 1000 and rounded to one decimal with the unit forced to "V";
                        // for example 30000 becomes 30.0 V.
                        if (row.Name.Equals("VDC", StringComparison.InvariantCultureIgnoreCase)) // Decode "BUS 300V"to "30.0V"
                        {
                            rowValue = (float)Math.Round(rowValue / 1000, 1);
                            uoM = "V";
                        }

                        // For Pharma the two thermostat rows are held back instead of added, and
                        // placed at the top after the loop according to the probe source.
                        if (Instance.DeviceType == DeviceType.Pharma)
                        {
                            if (row.Name.Equals("S1_NTC", StringComparison.InvariantCultureIgnoreCase))
                            {
                                airItem = new RealtimeItem()
                                {
                                    Key = row.Name,
                                    Description = Instance.FindRealtimeDescription(row.Name),
                                    MainValue = rowValue,
                                    UnitMeasureDescription = uoM,
                                    ShowDecimals = Instance.FindRealtimeShowDecimals(row.Name),
                                    SaturationMode = Instance.FindRealtimeDataSaturationMode(row.Name),
                                };
                                continue;
                            }
                            else if (row.Name.Equals("S6_PTX_TH", StringComparison.InvariantCultureIgnoreCase))
                            {
                                airPtItem = new RealtimeItem()
                                {
                                    Key = row.Name,
                                    Description = Instance.FindRealtimeDescription(row.Name),
                                    MainValue = rowValue,
                                    UnitMeasureDescription = uoM,
                                    ShowDecimals = Instance.FindRealtimeShowDecimals(row.Name),
                                    SaturationMode = Instance.FindRealtimeDataSaturationMode(row.Name),
                                };
                                continue;
                            }
                        }
                        else
                        {
                            // Each probe of a Bacchus mono pair averages into the other one
                            // already in the list, then is added with its own raw value. For
                            // example S1 4.0 followed by S2 6.0 on Mono_S2 shows S1 as 5.0 and S2
                            // as 6.0. The earlier row carries the mean.
                            if (row.Name.Equals("S1_NTC", StringComparison.InvariantCultureIgnoreCase) && Instance.DeviceType == DeviceType.Bacchus_Mono_S2)
                            {
                                var item = displayValues.FirstOrDefault(x => x.Key.Equals("S2_NTC", StringComparison.InvariantCultureIgnoreCase));
                                if (item != null)
                                    item.MainValue = (rowValue + item.MainValue) / 2;
                            }
                            else if (row.Name.Equals("S1_NTC", StringComparison.InvariantCultureIgnoreCase) && Instance.DeviceType == DeviceType.Bacchus_Mono_S3)
                            {
                                var item = displayValues.FirstOrDefault(x => x.Key.Equals("S3_NTC", StringComparison.InvariantCultureIgnoreCase));
                                if (item != null)
                                    item.MainValue = (rowValue + item.MainValue) / 2;
                            }
                            else if ((row.Name.Equals("S2_NTC", StringComparison.InvariantCultureIgnoreCase) && Instance.DeviceType == DeviceType.Bacchus_Mono_S2) ||
                                (row.Name.Equals("S3_NTC", StringComparison.InvariantCultureIgnoreCase) && Instance.DeviceType == DeviceType.Bacchus_Mono_S3))
                            {
                                var item = displayValues.FirstOrDefault(x => x.Key.Equals("S1_NTC", StringComparison.InvariantCultureIgnoreCase));
                                if (item != null)
                                    item.MainValue = (rowValue + item.MainValue) / 2;
                            }
                        }

                        // Everything not held back or merged is added in response order with its
                        // table labels.
                        displayValues.Add(new RealtimeItem()
                        {
                            Key = row.Name,
                            Description = Instance.FindRealtimeDescription(row.Name),
                            MainValue = rowValue,
                            UnitMeasureDescription = uoM,
                            ShowDecimals = Instance.FindRealtimeShowDecimals(row.Name),
                            SaturationMode = Instance.FindRealtimeDataSaturationMode(row.Name),
                        });
                    }
                }

                // Sort pharma items
                if (Instance.DeviceType == DeviceType.Pharma)
                {
                    // With both requested, the NTC row goes in first and the PT row is then
                    // inserted at index 0, ending above it.
                    if (showBothPharmaThermostat)
                    {
                        if (airItem != null)    // Put at the top
                            displayValues.Insert(0, airItem);
                        if (airPtItem != null)  // Put at the top, above air temperature
                            displayValues.Insert(0, airPtItem);
                    }
                    else
                    {
                        // Otherwise the board address picks which controller's probe source
                        // applies. Other addresses or an Unknown source insert neither row, so
                        // both stay out of the list.
                        if (boardAddress == 1)
                        {
                            if (Instance.PharmaPrimaryControllerThermostatProbeSource == PharmaThermostatProbeSource.NTC)
                            {
                                if (airItem != null)    // Put at the top
                                    displayValues.Insert(0, airItem);
                            }
                            else if (Instance.PharmaPrimaryControllerThermostatProbeSource == PharmaThermostatProbeSource.PT1000_T)
                            {
                                if (airPtItem != null)  // Put at the top
                                    displayValues.Insert(0, airPtItem);
                            }
                        }
                        else if (boardAddress == 3)
                        {
                            if (Instance.PharmaSecondaryControllerThermostatProbeSource == PharmaThermostatProbeSource.NTC)
                            {
                                if (airItem != null)    // Put at the top
                                    displayValues.Insert(0, airItem);
                            }
                            else if (Instance.PharmaSecondaryControllerThermostatProbeSource == PharmaThermostatProbeSource.PT1000_T)
                            {
                                if (airPtItem != null)  // Put at the top
                                    displayValues.Insert(0, airPtItem);
                            }
                        }
                    }
                }

                return displayValues;
            }
        }
        /// <summary>
        /// Returns null without calling the device when disconnected.
        /// </summary>
        public static async Task<List<AccessPoint>> ScanWifi()
        {
            if (!Instance.IsConnected)
                return null;

            return await TCPClient.Instance.ScanWifi();
        }
        /// <summary>
        /// Sends the credentials, then polls the cloud status until it reports STA_GOT_IP, up to 8
        /// attempts. Returns false after a warning on a send error, a slow attempt or a timeout,
        /// and true after a confirmation alert.
        /// </summary>
        public static async Task<bool> ConnectToWifi(string ssid, string password)
        {
            if (!Instance.IsConnected)
                return false;

            UserDialogs.Instance.ShowLoading("Connecting to " + ssid);
            await Task.Delay(100);

            // Set external SSID and password
            string result = await TCPClient.Instance.ConnectToWifi(ssid, password);
            // As everywhere in this class, a non-empty string from TCPClient is an error message.
            if (!string.IsNullOrEmpty(result))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }
            else
            {
                Stopwatch stopwatch = Stopwatch.StartNew();

                // Loop for a while to see if device connects successfully
                int testsCount = 0;
                // Each attempt waits 2 s and then rereads device info without display parameters,
                // so 8 attempts take at least 16 s.
                int maxTests = 8;
                bool connected = false;
                bool quickFail = false;
                while (testsCount < maxTests && !connected && !quickFail)
                {
                    stopwatch.Reset();
                    stopwatch.Restart();

                    UserDialogs.Instance.ShowLoading(String.Format("Connecting to {0}\nAttempt {1} of {2}", ssid, testsCount + 1, maxTests));
                    await Task.Delay(2000);

                    // Update infos
                    await Device.GetDeviceInfo(false, false);

                    // Check connection status
                    connected = !string.IsNullOrWhiteSpace(Device.Instance.DeviceInfos.CloudConnectionStatus) && Device.Instance.DeviceInfos.CloudConnectionStatus.Equals("STA_GOT_IP", StringComparison.InvariantCultureIgnoreCase);

                    ++testsCount;
                    stopwatch.Stop();

                    // A single attempt longer than 10 s stops the loop as a quick failure; for
                    // example an info read taking 9 s makes an 11 s attempt.
                    if (stopwatch.ElapsedMilliseconds > 10000)
                    {
                        connected = false;
                        quickFail = true;
                    }
                }

                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                // A quick failure and an exhausted loop get different messages; both return false.
                if (quickFail)
                {
                    await UserDialogs.Instance.AlertAsync("Unable to connect to " + ssid + ". The network doesn't allow any connection.", "Warning");
                    return false;
                }
                else if (!connected)
                {
                    await UserDialogs.Instance.AlertAsync("Unable to connect to " + ssid + ". Please make sure the password is correct and the network is available then try again.", "Warning");
                    return false;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Connected to " + ssid);
                }
            }

            return true;
        }
        /// <summary>
        /// Clears the stored external SSID and password (WES and WEP), then reboots with connection
        /// checking, which waits about 25 s and reruns the app startup checks.
        /// </summary>
        public static async Task<bool> ResetWifi()
        {
            if (!Instance.IsConnected)
                return false;

            UserDialogs.Instance.ShowLoading("Resetting wifi");
            await Task.Delay(100);

            // Set external SSID and password
            string result = await TCPClient.Instance.SetDisplayParameters(new List<(string, string)>() { ("WES", ""), ("WEP", "") });
            if (!string.IsNullOrEmpty(result))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }

            UserDialogs.Instance.HideLoading();
            await Task.Delay(100);
            await UserDialogs.Instance.AlertAsync("Device reboot\nPlease restart the app for new experience", "Information");
            await Device.RequestReboot(true);

            return true;
        }
        /// <summary>
        /// Asks the device to leave the network, waits 5 s, and rereads full device info. If the
        /// device still reports a network connection, the call counts as failed with "Please try
        /// again."
        /// </summary>
        public static async Task<bool> DisconnectFromWifi(string disconnectingMessage = "Disconnecting...", bool showDisconnectedAlert = true)
        {
            if (!Instance.IsConnected)
                return false;

            UserDialogs.Instance.ShowLoading(disconnectingMessage);
            await Task.Delay(100);
            string result = await TCPClient.Instance.DisconnectFromWifi();
            if (!string.IsNullOrEmpty(result))
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }
            else
            {
                // The 5 s pause gives the device time to drop the connection before the status is
                // reread.
                await Task.Delay(5000);
                await GetDeviceInfo(true, true);
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                if (Instance.DeviceInfos.IsConnectedToNetwork)
                {
                    await UserDialogs.Instance.AlertAsync("Please try again.", "Warning");
                    return false;
                }
                else
                {
                    if (showDisconnectedAlert)
                        await UserDialogs.Instance.AlertAsync("Disconnected");
                }
            }

            return true;
        }
        /// <summary>
        /// Unlike most calls here, errors return false without an alert.
        /// </summary>
        public static async Task<bool> UpdateFirmware()
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.UpdateFirmware();
            if (!string.IsNullOrEmpty(result))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Errors return false without an alert.
        /// </summary>
        public static async Task<bool> DeleteFirmwares()
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.DeleteFirmwares();
            if (!string.IsNullOrEmpty(result))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Sends the reboot. With checkConnection it then shows a countdown and reruns the app
        /// startup checks. Returns false without an alert when the request fails.
        /// </summary>
        public static async Task<bool> RequestReboot(bool checkConnection)
        {
            if (!Instance.IsConnected)
                return false;

            // Reboot device
            string result = await TCPClient.Instance.RequestReboot();
            if (!string.IsNullOrEmpty(result))
                return false;

            if (checkConnection)
            {
                // Wait 25 seconds for client to boot completely
                int secondsToWait = 25;
                // 25 / 5 gives 5 cycles, and each cycle delays waitCyclesCount × 1000 ms, which is
                // 5 s here. The countdown shows 25, 20, 15, 10 and 5.
                int waitCyclesCount = secondsToWait / 5;
                for (int waitCycles = 0; waitCycles < waitCyclesCount; ++waitCycles)
                {
                    UserDialogs.Instance.ShowLoading(String.Format("Waiting for reboot...\n{0} seconds remaining", secondsToWait - 5 * waitCycles));
                    await Task.Delay(waitCyclesCount * 1000);
                }

                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);

                // Reruns the app's startup checks once the countdown ends.
                await App.Instance.DoStartupChecks(false);
            }

            return true;
        }
        /// <summary>
        /// Errors return false without an alert.
        /// </summary>
        public static async Task<bool> DeleteConfigurationFiles()
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.DeleteConfigurationFiles();
            if (!string.IsNullOrEmpty(result))
                return false;
            else
                return true;
        }
        /// <summary>
        /// Lists the files on the device and keeps only names ending in .CTA, ignoring case. A
        /// listing error shows an alert and returns null.
        /// </summary>
        public static async Task<List<string>> GetConfigurationFiles()
        {
            if (!Instance.IsConnected)
                return null;

            (string errorMessage, List<string> files) = await TCPClient.Instance.GetConfigurationFilesList();
            if (!string.IsNullOrWhiteSpace(errorMessage) || files == null)
            {
                await UserDialogs.Instance.AlertAsync(errorMessage, "Error getting configuration files");
                return null;
            }

            List<string> onlyCtaFiles = new List<string>();
            foreach (string file in files)
            {
                if (file.EndsWith(".CTA", StringComparison.InvariantCultureIgnoreCase))
                    onlyCtaFiles.Add(file);
            }
            return onlyCtaFiles;
        }
        /// <summary>
        /// Reads one board's parameters and scales the integer fields by their decimals. For
        /// example value 235 with Decimals 1 becomes 23.5, and Min, Max and Step are scaled the
        /// same way. SetParameter reverses the scaling when writing.
        /// </summary>
        public static async Task<List<ParameterItem>> GetParameters(bool showLoading, int boardAddress = 1)
        {
            if (!Instance.IsConnected)
                return null;

            Stopwatch stopwatch = Stopwatch.StartNew();

            if (showLoading)
                UserDialogs.Instance.ShowLoading("Loading parameters");

            var response = await TCPClient.Instance.GetParameters(boardAddress);

            if (showLoading)
            {
                UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
            }

            if (response == null || response.Parameters == null || response.Parameters.Count <= 0)
            {
                await UserDialogs.Instance.AlertAsync("Unable to get device parameters", "Warning");
                return null;
            }
            else
            {
                List<ParameterItem> result = new List<ParameterItem>();
                foreach (var row in response.Parameters)
                {
                    float realInternalValue = row.Value;

                    float minInternalValue = row.Min;
                    float maxInternalValue = row.Max;
                    float stepInternalValue = row.Step;

                    // With zero decimals the raw numbers are used as they are.
                    if (row.Decimals > 0)
                    {
                        realInternalValue /= (float)Math.Pow(10, row.Decimals);
                        minInternalValue /= (float)Math.Pow(10, row.Decimals);
                        maxInternalValue /= (float)Math.Pow(10, row.Decimals);
                        stepInternalValue /= (float)Math.Pow(10, row.Decimals);
                    }

                    result.Add(new ParameterItem()
                    {
                        Name = row.Name,
                        BoardAddress = boardAddress,
                        InternalValue = realInternalValue,
                        UnitMeasure = row.UnitMeasure,
                        MinValue = minInternalValue,
                        MaxValue = maxInternalValue,
                        Step = stepInternalValue,
                        Decimals = row.Decimals,
                        CanBeEdited = row.Property.Equals("RW_READWRITE", StringComparison.InvariantCultureIgnoreCase),
                    });
                }
                stopwatch.Stop();
                return result;
            }
        }
        /// <summary>
        /// Display parameters keep their raw values and defaults, with no decimal scaling; an empty
        /// response gives a warning and null.
        /// </summary>
        public static async Task<List<DisplayParameterItem>> GetDisplayParameters(bool showLoading)
        {
            if (!Instance.IsConnected)
                return null;

            if (showLoading)
            {
                UserDialogs.Instance.ShowLoading("Loading parameters");
                await Task.Delay(500);
            }

            var response = await TCPClient.Instance.GetDisplayParameters();

            if (showLoading)
                UserDialogs.Instance.HideLoading();

            if (response == null || response.Parameters == null || response.Parameters.Count <= 0)
            {
                await UserDialogs.Instance.AlertAsync("Unable to get parameters", "Warning");
                return null;
            }
            else
            {
                List<DisplayParameterItem> result = new List<DisplayParameterItem>();
                foreach (var row in response.Parameters)
                {
                    result.Add(new DisplayParameterItem()
                    {
                        Name = row.Name,
                        InternalValue = row.Value,
                        DefaultValue = row.Default,
                    });
                }
                return result;
            }
        }
        /// <summary>
        /// Multiplies the value back to the device's integer scale before sending; for example 23.5
        /// with 1 decimal is sent as 235. The toast shows the unscaled value, and an error shows an
        /// alert named after the parameter.
        /// </summary>
        public static async Task<bool> SetParameter(string name, float value, int decimals, int boardAddress = 1)
        {
            if (!Instance.IsConnected)
                return false;

            float originalValue = value;
            if (decimals > 0)
                value *= (float)Math.Pow(10, decimals);

            string result = await TCPClient.Instance.SetParameter(name, value, boardAddress);
            if (string.IsNullOrEmpty(result))
            {
                ToastConfig toast = new ToastConfig(String.Format("{0} value set correctly to {1}", name, originalValue))
                {
                    Position = ToastPosition.Bottom
                };
                UserDialogs.Instance.Toast(toast);
                return true;
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(result, name + " error");
                return false;
            }
        }
        /// <summary>
        /// String overload; returns only success or failure, with no alert.
        /// </summary>
        public static async Task<bool> SetDisplayParameter(string name, string value)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.SetDisplayParameter(name, value);
            if (string.IsNullOrEmpty(result))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Integer overload with the same success rule.
        /// </summary>
        public static async Task<bool> SetDisplayParameter(string name, int value)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.SetDisplayParameter(name, value);
            if (string.IsNullOrEmpty(result))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Sends several name and value pairs in one call; an empty result means success.
        /// </summary>
        public static async Task<bool> SetDisplayParameters(List<(string name, string strValue)> parameters)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.SetDisplayParameters(parameters);
            if (string.IsNullOrEmpty(result))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Success when TCPClient returns an empty result; no alert is shown.
        /// </summary>
        public static async Task<bool> ConfigureAccessPoint(string password, string name)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.ConfigureAccessPoint(password, name);
            if (string.IsNullOrEmpty(result))
                return true;
            else
                return false;
        }
        /// <summary>
        /// An empty or missing list is treated as a failure, with a warning and null.
        /// </summary>
        public static async Task<List<DateTime>> GetLogDays()
        {
            if (!Instance.IsConnected)
                return null;

            var response = await TCPClient.Instance.GetLogDays();
            if (response == null || response.Count <= 0)
            {
                await UserDialogs.Instance.AlertAsync("Unable to get log days list", "Warning");
                return null;
            }
            else
            {
                return response;
            }
        }
        /// <summary>
        /// Errors are shown in an alert and return false.
        /// </summary>
        public static async Task<bool> ClearLogs()
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.ClearLogs();
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Error");
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Clears events on the given board; errors are shown in an alert.
        /// </summary>
        public static async Task<bool> ClearEvents(int boardAddress = 1)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.ClearEvents(boardAddress);
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Layout of a log sample, keyed by field name. It is null until ReadLogConfigFile succeeds
        /// and after any failure, and the decoders then return null or zero.
        /// </summary>
        public static Dictionary<string, LogFileConfigurationData> LogFileConfiguration = null;
        /// <summary>
        /// One field of a log sample. Size is in bits (the decoders divide it by 8), Offset is the
        /// byte position, Format 0, 1 or 2 means bit count, unsigned or signed, and Decimals (JSON
        /// "pco") is the decimal scale.
        /// </summary>
        public class LogFileConfigurationData
        {
            [JsonProperty("name")]
            public string Name { get; set; }
            [JsonProperty("size")]
            public int Size { get; set; }
            [JsonProperty("offset")]
            public int Offset { get; set; }
            [JsonProperty("format")]
            public int Format { get; set; }
            [JsonProperty("pco")]
            public int Decimals { get; set; }
            [JsonProperty("uom")]
            public string UnitMeasure { get; set; }
        }
        /// <summary>
        /// Reads log_1.cfg as a JSON array of field descriptions and indexes it by name. An empty
        /// read or a deserialisation error clears the layout and shows a warning.
        /// </summary>
        public static async Task ReadLogConfigFile()
        {
            if (!Instance.IsConnected)
                return;

            var response = await TCPClient.Instance.ReadFile("log_1.cfg");
            if (string.IsNullOrEmpty(response))
            {
                LogFileConfiguration = null;
                await UserDialogs.Instance.AlertAsync("Unable to read logs configuration file", "Warning");
                return;
            }
            else
            {
                try
                {
                    List<LogFileConfigurationData> logData = JsonConvert.DeserializeObject<List<LogFileConfigurationData>>(response);

                    LogFileConfiguration = new Dictionary<string, LogFileConfigurationData>();
                    foreach (var entry in logData)
                    {
                        // A later entry with the same name replaces an earlier one.
                        LogFileConfiguration[entry.Name] = entry;
                    }
                }
                catch (Exception)
                {
                    LogFileConfiguration = null;
                    await UserDialogs.Instance.AlertAsync("Unable to deserialize logs configuration file", "Warning");
                }
            }
        }

        /// <summary>
        /// Null contents are rejected with a warning before any transfer; progress and
        /// transactionsDelay are passed on to TCPClient unchanged.
        /// </summary>
        public static async Task<bool> WriteFile(byte[] contents, string fileName, bool isConfigurationFile, bool isFirmwareFile, Action<double> progress = null, int transactionsDelay = 100)
        {
            if (!Instance.IsConnected)
                return false;

            if (contents == null)
            {
                await UserDialogs.Instance.AlertAsync("Invalid file contents", "Warning");
                return false;
            }

            string result = await TCPClient.Instance.WriteFile(contents, fileName, isConfigurationFile, isFirmwareFile, progress, transactionsDelay);
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Errors are shown in an alert and return false.
        /// </summary>
        public static async Task<bool> UpdatePeripheralParameters(string filename)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.UpdatePeripheralParameters(filename);
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Errors are shown in an alert and return false.
        /// </summary>
        public static async Task<bool> WriteDateTime(DateTime dateTime)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.WriteDateTime(dateTime);
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Errors are shown in an alert and return false.
        /// </summary>
        public static async Task<bool> ChangeLightState(bool turnOn)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.ChangeLightState(turnOn);
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result, "Warning");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns TCPClient's error code as is, with RequestError when disconnected.
        /// </summary>
        public static async Task<ErrorCode> StartDefrost()
        {
            if (!Instance.IsConnected)
                return ErrorCode.RequestError;

            return await TCPClient.Instance.StartDefrost();
        }

        /// <summary>
        /// Errors are shown in an untitled alert and return false.
        /// </summary>
        public static async Task<bool> StopDefrost()
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.StopDefrost();
            if (!string.IsNullOrEmpty(result))
            {
                await UserDialogs.Instance.AlertAsync(result);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes WES and WEP; a password that is blank or whitespace is sent as an empty string.
        /// </summary>
        public static async Task<bool> SetWifiConnectionParameters(string ssid, string password)
        {
            if (!Instance.IsConnected)
                return false;

            string result = await TCPClient.Instance.SetDisplayParameters(new List<(string name, string value)>() { ("WES", ssid), ("WEP", string.IsNullOrWhiteSpace(password) ? "" : password) });
            return string.IsNullOrEmpty(result);
        }

        /// <summary>
        /// Returns one board's samples for one day. Today is always downloaded again; other days
        /// are served from CachedLogSamplesOfDay once downloaded. Failed downloads return null and
        /// are not cached.
        /// </summary>
        public static async Task<LogFileEncodedSamples> ReadLogSamplesOfDay(DateTime day, int boardAddress)
        {
            if (!Instance.IsConnected)
                return null;

            // Always download data of today
            if (day == DateTime.Today)
            {
                // The day is matched with exact DateTime equality, so it must carry no time of day
                // to equal DateTime.Today or hit the cache keys.
                var response = await TCPClient.Instance.GetLogSamplesForDay(day, boardAddress);
                if (response == null || response.Samples == null)
                    return null;
                else
                    return response;
            }

            // A day already cached for another board gets this board added to its inner
            // dictionary; a new day gets a new inner dictionary.
            if (CachedLogSamplesOfDay.TryGetValue(day, out Dictionary<int, LogFileEncodedSamples> foundInnerDict))
            {
                if (foundInnerDict.TryGetValue(boardAddress, out LogFileEncodedSamples samples))
                    return samples;
                samples = await TCPClient.Instance.GetLogSamplesForDay(day, boardAddress);
                if (samples == null || samples.Samples == null)
                    return null;
                foundInnerDict[boardAddress] = samples;
                return samples;
            }
            else
            {
                var samples = await TCPClient.Instance.GetLogSamplesForDay(day, boardAddress);
                if (samples == null || samples.Samples == null)
                    return null;
                CachedLogSamplesOfDay[day] = new Dictionary<int, LogFileEncodedSamples>() { { boardAddress, samples } };
                return samples;
            }
        }

        /// <summary>
        /// Copies Size/8 bytes starting at Offset and decodes them with the field's format and
        /// decimals. For example a field at offset 10 with size 16 reads bytes 10 and 11, and a
        /// sample of only 11 bytes gives null.
        /// </summary>
        public static float? DecodeLogSampleIntoFloat(byte[] sample, string name)
        {
            if (sample == null || LogFileConfiguration == null)
                return null;

            if (LogFileConfiguration.TryGetValue(name, out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;

                if ((offset + byteSize) > sample.Length)
                    return null;

                byte[] encodedValue = new byte[byteSize];
                Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);

                return DecodeValueIntoFloat(encodedValue, logData.Format, logData.Size, logData.Decimals);
            }
            else
                return null;
        }

        /// <summary>
        /// Same field extraction as the float version, but without decimal scaling.
        /// </summary>
        public static int? DecodeLogSampleIntoInt(byte[] sample, string name)
        {
            if (sample == null || LogFileConfiguration == null)
                return null;

            if (LogFileConfiguration.TryGetValue(name, out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;

                if ((offset + byteSize) > sample.Length)
                    return null;

                byte[] encodedValue = new byte[byteSize];
                Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);

                return DecodeValueIntoInt(encodedValue, logData.Format, logData.Size);
            }
            else
                return null;
        }

        /// <summary>
        /// Replays the samples in order, so an event opened by one sample is closed by a later
        /// sample where its bit is clear. A null input gives null, no samples give an empty list,
        /// and samples that all lack a usable time leave the result null.
        /// </summary>
        public static List<EventLogItem> DecodeLogEvents(LogFileEncodedSamples samples, DateTime baseDay)
        {
            if (samples == null || samples.Samples == null)
                return null;

            // No data
            if (samples.Samples.Count == 0)
                return new List<EventLogItem>();

            // Decode events
            List<EventLogItem> decodedEvents = null;
            foreach (var sample in samples.Samples)
            {
                DecodeLogEventsFromSample(sample, ref decodedEvents, baseDay);
            }
            return decodedEvents;
        }

        /// <summary>
        /// A sample without a readable time is skipped completely, including its event bits.
        /// </summary>
        private static void DecodeLogEventsFromSample(byte[] sample, ref List<EventLogItem> events, DateTime baseDay)
        {
            if (sample == null)
                return;

            var dateTime = ExtractDateFromLogSample(sample, baseDay);
            if (!dateTime.HasValue)
                return;

            // Alarms, faults and warnings are evaluated in that order against the same timestamp.
            ushort alarms = ExtractAlarmEvents(sample);
            ulong faults = ExtractFaultEvents(sample);
            ulong warnings = ExtractWarningEvents(sample);

            if (events == null)
                events = new List<EventLogItem>();

            EvaluateAlarms(alarms, dateTime.Value, ref events);
            EvaluateFaults(faults, dateTime.Value, ref events);
            EvaluateWarnings(warnings, dateTime.Value, ref events);
        }

        /// <summary>
        /// SingleOrDefault throws if more than one match is open. TurnOnOffEvent opens a new event
        /// only when none with that description is open, which keeps at most one open per
        /// description. For defrost the name is ignored.
        /// </summary>
        private static EventLogItem FindLastOpenEvent(string name, List<EventLogItem> events, bool defrost)
        {
            if (defrost)
                return events.SingleOrDefault(x => x.IsDefrost && x.EndTime == null);
            else
                return events.SingleOrDefault(x => x.Description == name && x.EndTime == null);
        }

        /// <summary>
        /// A set bit opens an event unless one with that description is already open, and a clear
        /// bit closes the open one at this sample's time. For example: set at 10:00 opens it, set
        /// at 10:05 does nothing, clear at 10:10 sets EndTime to 10:10.
        /// </summary>
        private static void TurnOnOffEvent(bool bitCheckResult, ref List<EventLogItem> events, string name, float? temperature, DateTime date)
        {
            if (bitCheckResult)
            {
                var foundItem = FindLastOpenEvent(name, events, false);
                if (foundItem != null)
                    return;

                events.Add(new EventLogItem()
                {
                    Description = name,
                    StartTime = date,
                });
            }
            else
            {
                var foundItem = FindLastOpenEvent(name, events, false);
                if (foundItem == null)
                    return;

                if (foundItem.EndTime == null)
                    foundItem.EndTime = date;
            }
        }

        /// <summary>
        /// Closes the open defrost event, if there is one, at the given time.
        /// </summary>
        private static void TurnOffDefrost(ref List<EventLogItem> events, float? temperature, DateTime date)
        {
            var foundItem = FindLastOpenEvent(null, events, true);
            if (foundItem == null)
                return;

            if (foundItem.EndTime == null)
                foundItem.EndTime = date;
        }

        /// <summary>
        /// Returns bits 8 to 11 as a number from 0 to 15. For example 0x0A00 masks to 0x0A00, and
        /// shifting right by 8 gives 10.
        /// </summary>
        public static uint ExtractDefrostStatus(uint actions)
        {
            uint defrostBitsMask = 0b0000_0000_0000_0000_0000_1111_0000_0000;
            return (actions & defrostBitsMask) >> 8;
        }

        /// <summary>
        /// Bits 0 to 7 of the 16-bit alarm word; the upper byte is not evaluated.
        /// </summary>
        private static void EvaluateAlarms(ushort alarms, DateTime date, ref List<EventLogItem> events)
        {
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0000_0001), ref events, "HIGH TEMPERATURE", null, date);             // High temperature
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0000_0010), ref events, "HIGH TEMP. [BLACK-OUT]", null, date);       // High temperature blackout
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0000_0100), ref events, "HIGH TEMPERATURE [DOOR]", null, date);      // High temperature door
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0000_1000), ref events, "LOW TEMPERATURE", null, date);              // Low temperature
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0001_0000), ref events, "HIGH TEMPERATURE 2", null, date);            // High temperature B
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0010_0000), ref events, "HIGH TEMP. [BLACK-OUT] 2", null, date);      // High temperature blackout B
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_0100_0000), ref events, "HIGH TEMPERATURE [DOOR] 2", null, date);     // High temperature door B
            TurnOnOffEvent(CheckSingleBit(alarms, 0b0000_0000_1000_0000), ref events, "LOW TEMPERATURE 2", null, date);             // Low temperature B
        }
        /// <summary>
        /// Bits 0 to 30 of the 64-bit fault word, then bits 32 to 43; bit 31 is not evaluated. Bit
        /// 4 and bit 24 are the same bits the live monitor-fault and board-damaged checks test.
        /// </summary>
        private static void EvaluateFaults(ulong faults, DateTime date, ref List<EventLogItem> events)
        {
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0000_0001), ref events, "THERMOSTAT PROBE", null, date); // Air : S1_NTC or S6_PTX_TH
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0000_0010), ref events, "S2 PROBE", null, date);     // Evaporator or S5_PTX_MON
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0000_0100), ref events, "S3 PROBE", null, date);     // Condenser
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0000_1000), ref events, "HUMIDITY PROBE", null, date);// Humidity
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0001_0000), ref events, "MONITOR PROBE", null, date);// S5_PTX_MON
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0010_0000), ref events, "BOARD PROBE", null, date); // Internal temperature probe
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_0100_0000), ref events, "HIGH BOARD TEMPERATURE", null, date);  // High internal temperature
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0000_1000_0000), ref events, "HIGH CONDENSER", null, date);   // High condenser
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0001_0000_0000), ref events, "LOW EVAPORATOR", null, date);   // Low evaporator
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0010_0000_0000), ref events, "HIGH PRESSURE STAGE 1", null, date);  // Pressure stage 1
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_0100_0000_0000), ref events, "HIGH PRESSURE STAGE 2", null, date);  // Pressure stage 2
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0000_1000_0000_0000), ref events, "DEFROST TIME-OUT", null, date);  // Defrost Time-out
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0001_0000_0000_0000), ref events, "DOOR SWITCH", null, date);   // Door switch
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0010_0000_0000_0000), ref events, "MAINS FAILURE", null, date);  // Mains failure
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_0100_0000_0000_0000), ref events, "RELAY U1", null, date);  // U1 Relay failure
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0000_1000_0000_0000_0000), ref events, "RELAY U2", null, date);  // U2 Relay failure

            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0001_0000_0000_0000_0000), ref events, "RELAY U3-U6", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0010_0000_0000_0000_0000), ref events, "LOAD U1", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_0100_0000_0000_0000_0000), ref events, "LOAD U2", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0000_1000_0000_0000_0000_0000), ref events, "LOAD U3", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0001_0000_0000_0000_0000_0000), ref events, "LOAD U4", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0010_0000_0000_0000_0000_0000), ref events, "LOAD U5", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_0100_0000_0000_0000_0000_0000), ref events, "LOAD U6", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0000_1000_0000_0000_0000_0000_0000), ref events, "LOGIC FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0001_0000_0000_0000_0000_0000_0000), ref events, "TWIN UNIT FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0010_0000_0000_0000_0000_0000_0000), ref events, "BATTERY FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_0100_0000_0000_0000_0000_0000_0000), ref events, "MICROSD FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0000_1000_0000_0000_0000_0000_0000_0000), ref events, "EXPANSION VALUE DRIVER FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0001_0000_0000_0000_0000_0000_0000_0000), ref events, "COMPRESSOR 1 FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0010_0000_0000_0000_0000_0000_0000_0000), ref events, "COMPRESSOR 2 FAILURE", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0100_0000_0000_0000_0000_0000_0000_0000), ref events, "THERMAL PROTECTION", null, date);
            // From here the masks pass 32 bits; faults is a ulong, so the ulong overload of
            // CheckSingleBit applies.
            TurnOnOffEvent(CheckSingleBit(faults, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_COMM", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0010_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0100_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_EXTREME OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b1000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_START", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_SHORTCIRCUIT", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0010_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC_ROTOR", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0100_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC1_COMM", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b1000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC1_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC1_INTERNAL", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0010_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC2_COMM", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b0100_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC2_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(faults, 0b1000_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "FAULT_VSC2_INTERNAL", null, date);
        }
        /// <summary>
        /// Bits 1 to 15 of the 64-bit warning word, then bits 32 to 40; bit 0 and bits 16 to 31 are
        /// not evaluated.
        /// </summary>
        private static void EvaluateWarnings(ulong warnings, DateTime date, ref List<EventLogItem> events)
        {
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0000_0010), ref events, "DOOR TIMEOUT", null, date);          // Door time-out
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0000_0100), ref events, "CLOGGED CONDENSER", null, date);      // Clogged condenser
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0000_1000), ref events, "THERMAL PROTECTION", null, date);      // Thermal protection
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0001_0000), ref events, "COMPRESSOR USAGE", null, date);        // Compressor usage
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0010_0000), ref events, "RELAY LIFE", null, date);             // Relay life
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_0100_0000), ref events, "DC VOLTAGE", null, date);             // DC voltage
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0000_1000_0000), ref events, "MAINS VOLTAGE", null, date);          // Mains voltage
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0001_0000_0000), ref events, "MAINS ABSENCE", null, date);          // Mains absence
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0010_0000_0000), ref events, "UNBALANCED PROBES", null, date);       // Unbalanced probes
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_0100_0000_0000), ref events, "BATTERY UNCONNECTED", null, date);     // Battery unconnected
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0000_1000_0000_0000), ref events, "SECURITY REGULATION ACTIVE", null, date);  // Security regulation active
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0001_0000_0000_0000), ref events, "ADDRESS 1 UNREAD", null, date);    // Address 1 unread
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0010_0000_0000_0000), ref events, "ADDRESS 2 UNREAD", null, date);    // Address 2 unread
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_0100_0000_0000_0000), ref events, "ADDRESS 3 UNREAD", null, date);    // Address 3 unread
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0000_0000_0000_0000_1000_0000_0000_0000), ref events, "ADDRESS 4 UNREAD", null, date);    // Address 4 unread

            // From here the masks pass 32 bits, so the ulong overload of CheckSingleBit applies.
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC_THERMAL_PROT", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0010_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0100_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC_SPEED_SET", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b1000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC1_THERMAL_PROT", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC1_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0010_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC1_SPEED_SET", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0100_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC2_THERMAL_PROT", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b1000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC2_OVERLOAD", null, date);
            TurnOnOffEvent(CheckSingleBit(warnings, 0b0001_0000_0000_0000_0000_0000_0000_0000_0000_0000_0000), ref events, "WARNING_VSC2_SPEED_SET", null, date);
        }

        /// <summary>
        /// True when any bit of the mask is set in the value, which for the single-bit masks used
        /// here means that bit. The overload follows the value type.
        /// </summary>
        public static bool CheckSingleBit(ushort value, ushort mask) { return (value & mask) != 0; }
        public static bool CheckSingleBit(uint value, uint mask) { return (value & mask) != 0; }
        public static bool CheckSingleBit(ulong value, ulong mask) { return (value & mask) != 0; }

        /// <summary>
        /// One '1' or '0' per relay, relay 1 first. A ControllerBt board gives 4 characters, a
        /// Controller2Outputs board 5, and other boards 6, and a PharmaController board also gets
        /// bit 6. For example value 5 on a six-relay board gives "101000".
        /// </summary>
        public static string ExtractReleOutputs(uint value)
        {
            string result = "";
            result += CheckSingleBit(value, 0b0000_0001) ? "1" : "0";
            result += CheckSingleBit(value, 0b0000_0010) ? "1" : "0";
            result += CheckSingleBit(value, 0b0000_0100) ? "1" : "0";
            result += CheckSingleBit(value, 0b0000_1000) ? "1" : "0";
            if (Instance.ControllerBoardInfos.Id != (int)BoardType.ControllerBt)
                result += CheckSingleBit(value, 0b0001_0000) ? "1" : "0";
            if (Instance.ControllerBoardInfos.Id != (int)BoardType.ControllerBt && Instance.ControllerBoardInfos.Id != (int)BoardType.Controller2Outputs)
                result += CheckSingleBit(value, 0b0010_0000) ? "1" : "0";
            if (Instance.ControllerBoardInfos.Id == (int)BoardType.PharmaController)
                result += CheckSingleBit(value, 0b0100_0000) ? "1" : "0";
            return new string(result.ToCharArray());
        }

        /// <summary>
        /// Each pass clears the lowest set bit, so the loop runs once per set bit; for example 1011
        /// becomes 1010, then 1000, then 0, giving 3.
        /// </summary>
        private static int CountBitsOn(uint buffer)
        {
            int result = 0;
            while (buffer != 0)
            {
                result++; buffer = buffer & (buffer - 1);
            }

            return result;
        }
        /// <summary>
        /// Same bit count summed over every byte of the array.
        /// </summary>
        private static int CountBitsOn(Byte[] buffer)
        {
            int result = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                var c = buffer[i];
                while (c != 0)
                {
                    result++; c = (byte)(c & (c - 1));
                }
            }
            return result;
        }
        /// <summary>
        /// Decodes raw field bytes by format, and for formats 1 and 2 by size in bits; BitConverter
        /// follows the platform's byte order. Unsupported formats or sizes, or too few bytes, leave
        /// 0, and decimals scale the result afterwards.
        /// </summary>
        private static float DecodeValueIntoFloat(byte[] encodedValue, int format, int size, int decimals)
        {
            float decodedValue = 0;
            if (encodedValue.Length == 0)
                return decodedValue;

            // Bit count uses every byte and ignores the size.
            if (format == 0)         // Bit count
                decodedValue = CountBitsOn(encodedValue);
            else if (format == 1)    // Unsigned
            {
                // Sizes 8, 16 and 32 are read as unsigned values; any other size leaves 0.
                if (size == 8)
                    decodedValue = encodedValue[0];
                else if (size == 16)
                {
                    if (encodedValue.Length >= 2)
                        decodedValue = BitConverter.ToUInt16(new byte[] { encodedValue[0], encodedValue[1] }, 0);
                }
                else if (size == 32 && encodedValue.Length >= 4)
                    decodedValue = BitConverter.ToUInt32(encodedValue, 0);
            }
            else if (format == 2)   // Signed
            {
                // For a signed byte, values with the top bit set have 256 subtracted; for example
                // 0xF6 (246) becomes -10.
                if (size == 8)
                {
                    decodedValue = encodedValue[0];
                    if ((encodedValue[0] & (byte)0x80) == 0x80)
                        decodedValue -= 256;
                }
                else if (size == 16)
                {
                    if (encodedValue.Length >= 2)
                        decodedValue = BitConverter.ToInt16(new byte[] { encodedValue[0], encodedValue[1] }, 0);
                }
                else if (size == 32 && encodedValue.Length >= 4)
                    decodedValue = BitConverter.ToInt32(encodedValue, 0);
            }

            // Scaling applies to every format, including bit counts; for example -10 with 1
            // decimal becomes -1.0.
            if (decimals > 0)
                decodedValue = decodedValue / ((float)Math.Pow(10, decimals));

            return decodedValue;
        }

        /// <summary>
        /// Integer version of the same decoding, with no decimal scaling; it is used for the time
        /// fields.
        /// </summary>
        private static int DecodeValueIntoInt(byte[] encodedValue, int format, int size)
        {
            int decodedValue = 0;
            if (encodedValue.Length == 0)
                return decodedValue;

            if (format == 0)         // Bit count
                decodedValue = CountBitsOn(encodedValue);
            else if (format == 1)    // Unsigned
            {
                if (size == 8)
                    decodedValue = encodedValue[0];
                else if (size == 16)
                {
                    if (encodedValue.Length >= 2)
                        decodedValue = BitConverter.ToUInt16(new byte[] { encodedValue[0], encodedValue[1] }, 0);
                }
                else if (size == 32 && encodedValue.Length >= 4)
                    decodedValue = (int)BitConverter.ToUInt32(encodedValue, 0);
            }
            else if (format == 2)   // Signed
            {
                if (size == 8)
                {
                    decodedValue = encodedValue[0];
                    if ((encodedValue[0] & (byte)0x80) == 0x80)
                        decodedValue -= 256;
                }
                else if (size == 16)
                {
                    if (encodedValue.Length >= 2)
                        decodedValue = BitConverter.ToInt16(new byte[] { encodedValue[0], encodedValue[1] }, 0);
                }
                else if (size == 32 && encodedValue.Length >= 4)
                    decodedValue = BitConverter.ToInt32(encodedValue, 0);
            }

            return decodedValue;
        }

        /// <summary>
        /// Reads HOUR, MIN and SEC from the sample and puts them on baseDay's date. A missing
        /// field, or one that does not fit in the sample, stays at -1 and makes the result null.
        /// </summary>
        public static DateTime? ExtractDateFromLogSample(byte[] sample, DateTime baseDay)
        {
            if (sample == null || LogFileConfiguration == null)
                return null;

            int hour = -1;
            int min = -1;
            int sec = -1;

            if (LogFileConfiguration.TryGetValue("HOUR", out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    hour = DecodeValueIntoInt(encodedValue, logData.Format, logData.Size);
                }
            }
            if (LogFileConfiguration.TryGetValue("MIN", out logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    min = DecodeValueIntoInt(encodedValue, logData.Format, logData.Size);
                }
            }
            if (LogFileConfiguration.TryGetValue("SEC", out logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    sec = DecodeValueIntoInt(encodedValue, logData.Format, logData.Size);
                }
            }
            // Negative decoded values fail this test, and out-of-range values such as hour 25 make
            // the constructor throw, giving null.
            if (hour >= 0 && min >= 0 && sec >= 0)
            {
                try
                {
                    return new DateTime(baseDay.Year, baseDay.Month, baseDay.Day, hour, min, sec);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
        /// <summary>
        /// The alarm word is used only when its field is exactly 2 bytes; any other size, a missing
        /// field or a missing layout gives 0.
        /// </summary>
        private static ushort ExtractAlarmEvents(byte[] sample)
        {
            if (sample == null || LogFileConfiguration == null)
                return 0;

            if (LogFileConfiguration.TryGetValue("ALARMS_CTR", out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length && byteSize == 2)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    return BitConverter.ToUInt16(encodedValue, 0);
                }
                else
                    return 0;
            }
            else
                return 0;
        }
        /// <summary>
        /// The fault word is used only when its field is exactly 8 bytes; anything else gives 0.
        /// </summary>
        private static ulong ExtractFaultEvents(byte[] sample)
        {
            if (sample == null || LogFileConfiguration == null)
                return 0;

            if (LogFileConfiguration.TryGetValue("FAULTS_CTR", out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length && byteSize == 8)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    return BitConverter.ToUInt64(encodedValue, 0);
                }
                else
                    return 0;
            }
            else
                return 0;
        }
        /// <summary>
        /// The warning word is used only when its field is exactly 8 bytes; anything else gives 0.
        /// </summary>
        private static ulong ExtractWarningEvents(byte[] sample)
        {
            if (sample == null || LogFileConfiguration == null)
                return 0;

            if (LogFileConfiguration.TryGetValue("WARNINGS_CTR", out LogFileConfigurationData logData))
            {
                int offset = logData.Offset;
                int byteSize = logData.Size / 8;
                if ((offset + byteSize) <= sample.Length && byteSize == 8)
                {
                    byte[] encodedValue = new byte[byteSize];
                    Buffer.BlockCopy(sample, offset, encodedValue, 0, byteSize);
                    return BitConverter.ToUInt64(encodedValue, 0);
                }
                else
                    return 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// Stores the value and notifies the calling property by name only when the value differs
        /// under the default equality comparer. Returns false with no event when it is unchanged,
        /// so extra notifications raised after a call also fire on unchanged values.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [System.Runtime.CompilerServices.CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }
        /// <summary>
        /// Raised for each stored change and for every derived property named in the setters.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no name given, the caller's member name is used; with no subscribers nothing
        /// happens.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
