/*
 * Collects device settings and status from name/value pairs read on the device: identity, access
 * point and external network credentials, server URLs, configuration file names and MAC address.
 * The list constructor copies each recognised key, keeps empty-string defaults for absent keys,
 * and then derives the access point friendly name from the SSID and MAC address. Only
 * CloudConnectionStatus raises change notifications; Update refreshes that one value on an
 * existing instance, and its setter also notifies the two connection flags that depend on it.
 */
using SolvoRo.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace SolvoRo.Models
{
    /// <summary>
    /// This class wraps device specific infos.
    /// </summary>
    public class DeviceInfos : INotifyPropertyChanged
    {
        #region properties

        /// <summary>
        /// DealerId and CID are not set by either constructor; they stay 0 unless a caller assigns
        /// them.
        /// </summary>
        public int DealerId { get; set; }

        public int CID { get; set; }
        public string SerialNumber { get; set; } = "";
        public string Model { get; set; } = "";
        public string Description { get; set; } = "";

        public string AccessPointSSID { get; set; } = "";
        public string AccessPointPassword { get; set; } = "";
        public string AccessPointFriendlyName { get; set; } = "";

        public string CloudUrl { get; set; } = "";
        public string RegistrationUrl { get; set; } = "";

        public string DisplayConfigurationFileName { get; set; } = "";
        public string ControllerConfigurationFileName { get; set; } = "";

        public string MacAddress { get; set; } = "";
        public string ProgrammingDateTime { get; set; } = "";

        /// <summary>
        /// External network name.
        /// </summary>
        public string ExternalSSID { get; set; } = "";
        /// <summary>
        /// External network password.
        /// </summary>
        public string ExternalPassword { get; set; } = "";
        /// <summary>
        /// External network IP address.
        /// </summary>
        public string ExternalIP { get; set; } = "";
        /// <summary>
        /// External network netmask.
        /// </summary>
        public string ExternalNetmask { get; set; } = "";
        /// <summary>
        /// External network gateway.
        /// </summary>
        public string ExternalGateway { get; set; } = "";

        /// <summary>
        /// Backing field for CloudConnectionStatus; it starts empty, which the connection flags
        /// treat as not connected.
        /// </summary>
        string cloudConnectionStatus = "";
        public string CloudConnectionStatus
        {
            get
            {
                return cloudConnectionStatus;
            }
            set
            {
                // SetProperty raises CloudConnectionStatus only when the value actually changes,
                // but the two flag notifications below are raised on every assignment because
                // their getters read this status.
                SetProperty(ref cloudConnectionStatus, value, nameof(CloudConnectionStatus));
                OnPropertyChanged(nameof(IsConnectedToNetwork));
                OnPropertyChanged(nameof(IsNotConnectedToNetwork));
            }
        }

        public bool IsConnectedToNetwork
        {
            get
            {
                // A null, empty or whitespace status counts as not connected before any string
                // comparison is made.
                if (string.IsNullOrWhiteSpace(CloudConnectionStatus))
                {
                    return false;
                }

                // Connected means the status is STA_GOT_IP, or STA_DISCONNECTED while an external
                // SSID is configured, both compared ignoring case. ExternalSSID raises no
                // notification, so changing it alone does not refresh bound flags until the status
                // is set again.
                return (
                    CloudConnectionStatus.Equals("STA_GOT_IP", StringComparison.InvariantCultureIgnoreCase) ||
                    (
                        CloudConnectionStatus.Equals("STA_DISCONNECTED", StringComparison.InvariantCultureIgnoreCase) &&
                        !string.IsNullOrWhiteSpace(ExternalSSID)));
            }
        }

        public bool IsNotConnectedToNetwork
        {
            get
            {
                // Always the negation of IsConnectedToNetwork, and notified alongside it by the
                // status setter.
                return !IsConnectedToNetwork;
            }
        }

        #endregion

        /// <summary>
        /// This method updates a device infos instance.
        /// </summary>
        /// <param name="loadedData"></param>
        public void Update(List<DeviceInfoData> loadedData)
        {
            // Only the station status is refreshed; every other property keeps its value.
            // Assigning through the property rather than the field makes the setter raise the
            // change events.
            var csStatus = loadedData.FirstOrDefault(x => x.Name.Equals("CURRENT STATION STATUS", StringComparison.InvariantCultureIgnoreCase));
            if (csStatus != null)
            {
                CloudConnectionStatus = csStatus.Value;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceInfos()
        {

        }

        /// <summary>
        /// Constructor. Builds an instance of this class from data read on device.
        /// </summary>
        /// <param name="loadedData"></param>
        public DeviceInfos(List<DeviceInfoData> loadedData)
        {
            // Each lookup below takes the first entry whose name matches ignoring case; an absent
            // key leaves the property at its empty-string default, and a present key copies its
            // value as is.
            var sn = loadedData.FirstOrDefault(x => x.Name.Equals("SNR", StringComparison.InvariantCultureIgnoreCase));
            if (sn != null)
            {
                this.SerialNumber = sn.Value;
            }

            var mod = loadedData.FirstOrDefault(x => x.Name.Equals("MDR", StringComparison.InvariantCultureIgnoreCase));
            if (mod != null)
            {
                this.Model = mod.Value;
            }

            var desc = loadedData.FirstOrDefault(x => x.Name.Equals("DSC", StringComparison.InvariantCultureIgnoreCase));
            if (desc != null)
            {
                this.Description = desc.Value;
            }

            var apssid = loadedData.FirstOrDefault(x => x.Name.Equals("WLS", StringComparison.InvariantCultureIgnoreCase));
            if (apssid != null)
            {
                this.AccessPointSSID = apssid.Value;
            }

            var appwd = loadedData.FirstOrDefault(x => x.Name.Equals("WLP", StringComparison.InvariantCultureIgnoreCase));
            if (appwd != null)
            {
                this.AccessPointPassword = appwd.Value;
            }

            var extSsid = loadedData.FirstOrDefault(x => x.Name.Equals("WES", StringComparison.InvariantCultureIgnoreCase));
            if (extSsid != null)
            {
                this.ExternalSSID = extSsid.Value;
            }

            var extPwd = loadedData.FirstOrDefault(x => x.Name.Equals("WEP", StringComparison.InvariantCultureIgnoreCase));
            if (extPwd != null)
            {
                this.ExternalPassword = extPwd.Value;
            }

            var extIp = loadedData.FirstOrDefault(x => x.Name.Equals("CURRENT IP", StringComparison.InvariantCultureIgnoreCase));
            if (extIp != null)
            {
                this.ExternalIP = extIp.Value;
            }

            var extNm = loadedData.FirstOrDefault(x => x.Name.Equals("CURRENT NETMASK", StringComparison.InvariantCultureIgnoreCase));
            if (extNm != null)
            {
                this.ExternalNetmask = extNm.Value;
            }

            var extGw = loadedData.FirstOrDefault(x => x.Name.Equals("CURRENT GW", StringComparison.InvariantCultureIgnoreCase));
            if (extGw != null)
            {
                this.ExternalGateway = extGw.Value;
            }

            var csStatus = loadedData.FirstOrDefault(x => x.Name.Equals("CURRENT STATION STATUS", StringComparison.InvariantCultureIgnoreCase));
            if (csStatus != null)
            {
                // Set through the property so the dependent flags are notified too; inside the
                // constructor no handler is attached yet, so this only stores the value.
                CloudConnectionStatus = csStatus.Value;
            }

            var cloudUrl = loadedData.FirstOrDefault(x => x.Name.Equals("SRV", StringComparison.InvariantCultureIgnoreCase));
            if (cloudUrl != null)
            {
                this.CloudUrl = cloudUrl.Value;
            }

            var regUrl = loadedData.FirstOrDefault(x => x.Name.Equals("REG", StringComparison.InvariantCultureIgnoreCase));
            if (regUrl != null)
            {
                this.RegistrationUrl = regUrl.Value;
            }

            var displayCfgFileName = loadedData.FirstOrDefault(x => x.Name.Equals("DFN", StringComparison.InvariantCultureIgnoreCase));
            if (displayCfgFileName != null)
            {
                this.DisplayConfigurationFileName = displayCfgFileName.Value;
            }

            var ctrlCfgFileName = loadedData.FirstOrDefault(x => x.Name.Equals("CF1", StringComparison.InvariantCultureIgnoreCase));
            if (ctrlCfgFileName != null)
            {
                this.ControllerConfigurationFileName = ctrlCfgFileName.Value;
            }
            else
            {
                // A missing CF1 entry explicitly sets the controller file name to an empty string,
                // the same value as its initializer.
                this.ControllerConfigurationFileName = string.Empty;
            }

            var macAddress = loadedData.FirstOrDefault(x => x.Name.Equals("MAC ADDRESS", StringComparison.InvariantCultureIgnoreCase));
            if (macAddress != null)
            {
                // MacAddress must be set before the suffix is taken below; without a MAC ADDRESS
                // entry it stays empty and so does the suffix.
                this.MacAddress = macAddress.Value;
            }

            // macaddress is in the form "xx:xx:xx:xx:xx:xx". The last two characters are used as suffix.
            var suffix = MacAddress.Length >= 2 ? MacAddress.Substring(MacAddress.Length - 2) : MacAddress; // get last two chars from MAC address...
            // Example: a MAC ending in "1F" gives suffix "1F" and prefix "FLEX_AP_1F_"; a MAC
            // shorter than two characters is used whole, so an empty MAC gives "FLEX_AP__".
            var prefix = $"FLEX_AP_{suffix}_"; // build the prefix "FLEX_AP_<suffix>_"...

            var apName = this.AccessPointSSID;
            // The prefix is matched ignoring case. With prefix "FLEX_AP_1F_", SSID
            // "FLEX_AP_1F_Cellar" gives friendly name "Cellar", while "FLEX_AP_2A_Cellar" or any
            // other SSID gives an empty friendly name.
            if (!apName.StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                // No prefix has been found. in this case the friendly name is not defined.
                this.AccessPointFriendlyName = "";
            }
            else
            {
                // cut prefix to have the ap friendly name...
                this.AccessPointFriendlyName = apName.Substring(prefix.Length);
            }
        }

        #region INotifyPropertyChanged

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            // Returns false and raises nothing when the default equality comparer finds the value
            // unchanged; otherwise it stores the value, runs onChanged, then raises
            // PropertyChanged with the caller's member name supplied by CallerMemberName.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name; with no subscribers the null-conditional
        /// call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #endregion


    }
}
