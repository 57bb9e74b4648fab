using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SolvoRo.Models
{
    /// <summary>
    /// This class holds information relative to a controller parameter.
    /// </summary>
    public class ParameterItem : INotifyPropertyChanged
    {
        #region properties

        public string Name { get; set; }
        public int BoardAddress { get; set; }
        public string UnitMeasure { get; set; }
        public float MinValue { get; set; }
        public float MaxValue { get; set; }
        public float Step { get; set; }
        public int Decimals { get; set; }
        public bool CanBeEdited { get; set; }
        public string SelectValueDescription => $"Select {Name} value";
        float paramValue;

        /// <summary>
        /// It holds the value for a parameter updating the UI.
        /// It performs also device updating for external changes. If update on device is not successful the previous value is restored.
        /// </summary>
        public float Value
        {
            get { return paramValue; }
            set
            {
                // Exact float comparison: only a changed value triggers a device write.
                if (paramValue != value)
                {
                    // Captured before SetProperty so a failed device write can roll back.
                    var originalValue = paramValue;

                    SetProperty(ref paramValue, value);

                    // The setter returns before the device answers, and the UI shows the new value
                    // meanwhile.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        var updateResult = await Communication.Device.SetParameter(this.Name, value, Decimals, BoardAddress);
                        // Rolls back only if no later assignment replaced the value while the
                        // write was pending.
                        if (!updateResult && paramValue == value)
                        {
                            // Writes the field directly so the rollback raises a change without
                            // another device write.
                            paramValue = originalValue;
                            OnPropertyChanged(nameof(Value));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// It holds the value for a parameter updating the UI and not device.
        /// </summary>
        public float InternalValue
        {
            set
            {
                // Raises the change under Value so bindings to Value refresh.
                SetProperty(ref paramValue, value, nameof(Value));
            }
        }

        #endregion

        #region INotifyPropertyChanged

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "")
        {
            // Equal values are neither stored nor notified.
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
