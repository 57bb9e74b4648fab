/*
 * Holds the wifi networks the device reports in a scan. Each GetItemsAsync call asks the device to
 * scan and, when a list comes back, replaces the collection with a new one holding those access
 * points; a null result keeps the previous list. In design mode the constructor preloads four
 * sample networks.
 */
using SolvoRo.Communication;
using SolvoRo.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolvoRo.Services
{
    /// <summary>
    /// Class that allows to read wifi networks around.
    /// </summary>
    public class WifiNetworkDataStore
    {
        ObservableCollection<AccessPoint> items;

        public WifiNetworkDataStore()
        {
            items = new ObservableCollection<AccessPoint>();

            if (DesignMode.IsDesignModeEnabled)
            {
                items = new ObservableCollection<AccessPoint>()
                {
                    new AccessPoint()
                    {
                        // The sample RSSI values -10, -70, -100 and -200 map through
                        // AccessPoint.IconText to wifi_4, wifi_3, wifi_1 and wifi_1.
                        SSID = "A",
                        Authentication = "open",
                        RSSI = -10,
                    },
                    new AccessPoint()
                    {
                        SSID = "B",
                        Authentication = "open",
                        RSSI = -70,
                    },
                    new AccessPoint()
                    {
                        SSID = "C",
                        Authentication = "open",
                        RSSI = -100,
                    },
                    new AccessPoint()
                    {
                        SSID = "D",
                        Authentication = "open",
                        RSSI = -200,
                    },
                };
            }
        }

        /// <summary>
        /// This method requests new data from device.
        /// </summary>
        /// <returns></returns>
        async Task RequestData()
        {
            var remoteItems = await Communication.Device.ScanWifi();
            if (remoteItems == null)
            {
                if (items == null)
                {
                    items = new ObservableCollection<AccessPoint>();
                }

                return;
            }

            // A new collection is created on every successful scan, so networks no longer reported
            // disappear and a collection returned earlier is not updated.
            items = new ObservableCollection<AccessPoint>();

            foreach (var remoteItem in remoteItems)
            {
                items.Add(remoteItem);
            }
        }

        /// <summary>
        /// This method returns wifi networks.
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<AccessPoint>> GetItemsAsync()
        {
            await RequestData();

            // Returns the current collection, which is the previous one if the scan gave null.
            return items;
        }
    }
}
