/*
 * Keeps a collection of realtime values for one board address and refreshes it from the device.
 * GetItemsAsync always rebuilds the collection and returns the new one, while UpdateItemsAsync
 * merges values by key into the existing items when the item count is unchanged. In design mode
 * the constructor fills sample items instead of an empty list; these are replaced once the device
 * returns data.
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
    /// Class that allows to read/update device's realtime values.
    /// </summary>
    public class RealtimeDataStore
    {
        /// <summary>
        /// Replaced rather than cleared when rebuilt, so a collection returned earlier stops
        /// receiving items after a rebuild; only values changed in place still reach it.
        /// </summary>
        ObservableCollection<RealtimeItem> items;

        int BoardAddress { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="boardAddress"></param>
        public RealtimeDataStore(int boardAddress)
        {
            this.BoardAddress = boardAddress;

            items = new ObservableCollection<RealtimeItem>();

            if (DesignMode.IsDesignModeEnabled)
            {
                items = new ObservableCollection<RealtimeItem>()
                {
                    new RealtimeItem()
                    {
                        Key = "TCH",
                        Description = "THERMOSTAT",
                        MainValue = -19.4f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "EVH",
                        Description = "EVAPORATOR",
                        MainValue = -27.6f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "CDS",
                        Description = "CONDENSER",
                        MainValue = 34.2f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "BRD",
                        Description = "BOARD",
                        MainValue = 41.0f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "TUN",
                        Description = "TUNING",
                        MainValue = -36.7f,
                        UnitMeasureDescription = "°C"
                    },


                    new RealtimeItem()
                    {
                        Key = "DLT",
                        Description = "DELTA",
                        MainValue = 12.4f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "PSU",
                        Description = "POWER SUPPLY",
                        MainValue = 13.9f,
                        UnitMeasureDescription = "°C"
                    },

                    new RealtimeItem()
                    {
                        Key = "CPS",
                        Description = "COMPRESSOR SPEED",
                        MainValue = 2400f,
                        UnitMeasureDescription = "rpm"
                    },

                    new RealtimeItem()
                    {
                        Key = "C1H",
                        Description = "COMPRESSOR [1h]",
                        MainValue = 67f,
                        UnitMeasureDescription = "%"
                    },
                };
            }
        }

        /// <summary>
        /// This method fetches fresh data from device.
        /// </summary>
        /// <param name="forceRefresh"></param>
        /// <returns></returns>
        async Task RequestData(bool forceRefresh)
        {
            // The board address given to the constructor selects which board is read.
            var remoteItems = await Communication.Device.GetRealtimeValues(false, BoardAddress, false);
            // A null result keeps the current items unchanged; the check below only makes sure
            // there is a collection to return.
            if (remoteItems == null)
            {
                if (items == null)
                {
                    items = new ObservableCollection<RealtimeItem>();
                }

                return;
            }

            // Rebuild when forced, when there is no collection, or when the counts differ.
            // Example: 9 cached items and 8 returned give a new collection of 8, while 9 and 9
            // take the merge path.
            if (forceRefresh ||
                items == null ||
                items.Count != remoteItems.Count)
            {
                items = new ObservableCollection<RealtimeItem>();

                foreach (var remoteItem in remoteItems)
                {
                    items.Add(remoteItem);
                }
            }
            else
            {
                foreach (var remoteItem in remoteItems)
                {
                    // Items are matched by Key. If counts match but one key is new, it is appended
                    // and the old item stays, so the next call sees 10 against 9 and rebuilds.
                    var item = items.FirstOrDefault(i => i.Key == remoteItem.Key);
                    if (item == null)
                    {
                        items.Add(remoteItem);
                    }
                    else
                    {
                        // Only the two values are copied into the existing object; its
                        // description, unit and other fields keep what was first loaded.
                        item.MainValue = remoteItem.MainValue;
                        item.SecondaryValue = remoteItem.SecondaryValue;
                    }
                }
            }
        }

        /// <summary>
        /// This method updates realtime values.
        /// </summary>
        /// <returns></returns>
        public async Task UpdateItemsAsync()
        {
            await RequestData(false);
        }

        /// <summary>
        /// This method returns realtime values. If required fresh values are fetched from device.
        /// </summary>
        /// <returns></returns>
        public async Task<ObservableCollection<RealtimeItem>> GetItemsAsync()
        {
            // This will ALWAYS refresh REALTIME values...
            await RequestData(true);

            // Returns the collection created by the forced refresh, or the previous one if the
            // device returned null.
            return items;
        }
    }
}
