/*
 * Supplies the parameter list shown for a board. In design mode the constructor fills the
 * collection with fixed sample parameters so the previewer has something to render; at run time
 * the collection starts empty. GetItemsAsync reads the parameters from the device for a given
 * board address and returns them in a fresh collection, which replaces the stored one.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using SolvoRo.Models;
using SolvoRo.Communication;

namespace SolvoRo.Services
{
    public class ParametersDataStore {
        /// <summary>
        /// Replaced rather than cleared by each GetItemsAsync call, so a view bound to an earlier
        /// collection keeps showing the old values.
        /// </summary>
        ObservableCollection<ParameterItem> items;

        public ParametersDataStore() {
            items = new ObservableCollection<ParameterItem>();

// Xamarin.Forms sets this flag only in the design-time previewer, so on a device the constructor
// leaves items empty.
if (Xamarin.Forms.DesignMode.IsDesignModeEnabled) {
            // The samples mix integer and fractional ranges, such as ALH from -99.9 to 60 °C in
            // 0.1 steps, and include read-only entries with CanBeEdited set to false.
            foreach (ParameterItem param in new List<ParameterItem> {
                new ParameterItem {
                    Name = "ADR",
                    Value = 1,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 3,
                    Step = 1,
                    CanBeEdited = true
                },
                new ParameterItem {
                    Name = "EVO",
                    Value = 130,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 2047,
                    Step = 1,
                    CanBeEdited = true
                },
                new ParameterItem {
                    Name = "IS1",
                    Value = 15,
                    UnitMeasure = "num",
                    MinValue = 511,
                    MaxValue = 2047,
                    Step = 1,
                    CanBeEdited = true
                }, 
                new ParameterItem {
                    Name = "IS2",
                    Value = 63,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 255,
                    Step = 1,
                    CanBeEdited = true
                },
                new ParameterItem {
                    Name = "OS1",
                    Value = 0,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 255,
                    Step = 1,
                    CanBeEdited = false
                },
                new ParameterItem {
                    Name = "OS2",
                    Value = 1,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 255,
                    Step = 1,
                    CanBeEdited = true
                },
                new ParameterItem {
                    Name = "FOP",
                    Value = 234,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 255,
                    Step = 1,
                    CanBeEdited = false
                },
                new ParameterItem {
                    Name = "DOP",
                    Value = 128,
                    UnitMeasure = "num",
                    MinValue = 1,
                    MaxValue = 255,
                    Step = 1,
                    CanBeEdited = true
                },
                new ParameterItem {
                    Name = "ALH",
                    Value = 8,
                    UnitMeasure = "°C",
                    MinValue = -99.9f,
                    MaxValue = 60f,
                    Step = 0.1f,
                    CanBeEdited = true
                }
            }) {
                 items.Add(param);
            }
}
    }

    /// <summary>
    /// Reads the board's parameters through Device.GetParameters and copies them into a new
    /// collection. A null result gives an empty collection rather than null, and exceptions from
    /// the read reach the caller.
    /// </summary>
    public async Task<ObservableCollection<ParameterItem>> GetItemsAsync(int boardAddress) {
        List<ParameterItem> res = await Device.GetParameters(false, boardAddress);

        items = new ObservableCollection<ParameterItem>();

        if (res != null) {
            foreach (ParameterItem p in res) {
                items.Add(p);
            }
        }

        return items;
    }
    }
}
