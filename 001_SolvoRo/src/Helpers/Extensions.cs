using System;
using Xamarin.Forms;

namespace SolvoRo.Helpers
{
    public static class EntryExtensions
    {
        /// <summary>
        /// Turns off the keyboard's word suggestions for the entry.
        /// </summary>
        public static Entry DisablePredictiveText(this Entry entry)
        {
            entry.IsTextPredictionEnabled = false;
            return entry;
        }
    }
}

namespace SolvoRo
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Runs an action on the object and returns the object, for use inside initializers.
        /// </summary>
        public static T Apply<T>(this T obj, Action<T> action)
        {
            action(obj);
            return obj;
        }
    }
}
