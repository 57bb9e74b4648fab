using SolvoRo.Models;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolvoRo.Converters
{
    /// <summary>
    /// RealtimeItem -> its main value (parameter "false") or its secondary value (parameter "true", "" when missing),
    /// saturated and formatted as the item says.
    /// </summary>
    public class RealtimeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is RealtimeItem item))
                return "";

            float? itemValue = string.Equals(parameter?.ToString(), "true", StringComparison.InvariantCultureIgnoreCase) ? item.SecondaryValue : item.MainValue;
            if (!itemValue.HasValue)
                return "";

            return Communication.Tools.SaturateValue(itemValue.Value, item.SaturationMode, item.ShowDecimals ? 1 : 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
