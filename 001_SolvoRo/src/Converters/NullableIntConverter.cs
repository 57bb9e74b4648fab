using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolvoRo.Converters
{
    /// <summary>
    /// int? <-> entry text: null is the empty text, and an empty or invalid text is null.
    /// </summary>
    public class NullableIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is int number) ? number.ToString() : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (int.TryParse(value as string, out int number))
                return number;
            return null;
        }
    }
}
