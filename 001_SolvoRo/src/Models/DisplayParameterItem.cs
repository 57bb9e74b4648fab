using SolvoRo.Communication;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SolvoRo.Models
{
    /// <summary>
    /// This class holds information relative to a display parameter.
    /// </summary>
    public class DisplayParameterItem : INotifyPropertyChanged
    {
        #region properties

        public string Name { get; set; }
        public string DefaultValue { get; set; } = "";
        string paramValue;

        /// <summary>
        /// It holds the value for a display parameter updating the UI.
        /// It performs also device updating for external changes. If update on device is not successful the previous value is restored.
        /// </summary>
        public string Value
        {
            get { return paramValue; }
            set
            {
                // Assigning the same value does nothing, so it never causes a device write.
                if (paramValue != value)
                {

                    var originalValue = paramValue;

                    // The UI shows the new value at once, before the device confirms it.
                    SetProperty(ref paramValue, value);

                    // The device write is queued on the main thread, so the setter returns before
                    // the write completes.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                    {
                        var updateResult = await Communication.Device.SetDisplayParameter(this.Name, value);
                        // Rolls back only if the value is still the one that was sent, so a newer
                        // assignment is not undone by an older failure. The rollback writes the
                        // field directly, which avoids a second device write.
                        if (!updateResult && paramValue == value)
                        {
                            paramValue = originalValue;
                            OnPropertyChanged(nameof(Value));
                        }
                    });
                }
            }
        }

        /// <summary>
        /// It holds the value for a display parameter updating the UI and not device.
        /// It does no more validations.
        /// </summary>
        public string InternalValue
        {
            set
            {
                // Updates only the backing field and notifies. It never writes to the device and
                // never rolls back.
                SetProperty(ref paramValue, value);
            }
        }

        #endregion

        #region INotifyPropertyChanged

        protected bool SetProperty<T>(ref T backingStore, T value,
            [CallerMemberName]string propertyName = "",
            Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName]string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion

        #endregion
    }
}
