/*
 * A realtime reading that can be bound, with its display settings. Each value setter notifies its
 * own name and also Instance, so bindings on the whole item through RealtimeValueConverter
 * reformat. A change of SecondaryValue also refreshes ValuesDivider. The descriptive properties
 * raise no notification, so changing them after binding is not shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolvoRo.Models
{
    /// <summary>
    /// This class holds a realtime value read from the device: a main value and an optional secondary one.
    /// </summary>
    public class RealtimeItem : INotifyPropertyChanged
    {
        #region properties

        public string Key { get; set; }
        public string Description { get; set; }
        public string UnitMeasureDescription { get; set; }
        public bool ShowDecimals { get; set; }
        public RealtimeSaturationMode SaturationMode { get; set; }

        float mainValue;
        public float MainValue
        {
            get { return mainValue; }
            set
            {
                // Instance is notified only on a real change, because SetProperty returns false
                // for an equal value.
                if (SetProperty(ref mainValue, value))
                    OnPropertyChanged(nameof(Instance));
            }
        }

        float? secondaryValue;
        public float? SecondaryValue
        {
            get { return secondaryValue; }
            set
            {
                // Going between null and a value switches the divider between "" and " / ", so the
                // divider is notified along with Instance.
                if (SetProperty(ref secondaryValue, value))
                {
                    OnPropertyChanged(nameof(Instance));
                    OnPropertyChanged(nameof(ValuesDivider));
                }
            }
        }

        /// <summary>
        /// The item itself, for the bindings that format both values (RealtimeValueConverter); notified on every value change.
        /// </summary>
        public RealtimeItem Instance => this;

        /// <summary>
        /// With a secondary value the text reads main, " / ", secondary; with null, both the
        /// divider and the secondary text are empty.
        /// </summary>
        public string ValuesDivider => SecondaryValue.HasValue ? " / " : "";

        /// <summary>
        /// A leading space lets the unit follow the value directly; a null or empty unit gives "".
        /// </summary>
        public string UnitMeasureDescriptionComplete => string.IsNullOrEmpty(UnitMeasureDescription) ? "" : " " + UnitMeasureDescription;

        #endregion

        #region INotifyPropertyChanged

        /// <summary>
        /// Uses the type's default equality, so for float? null equals null and an equal value
        /// skips notification. The name defaults to the calling property.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion
    }
}
