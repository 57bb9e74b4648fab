/*
 * Converters for report result views turn a result flag into a label and a report date into
 * day.month.year text; both are one-way and throw NotSupportedException on ConvertBack.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolvoRo.Converters
{
    /// <summary>
    /// Result flag -> "OK" / "FAILED".
    /// </summary>
    public class ResultTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything but a boxed true, including null or a value of another type, shows as
            // "FAILED".
            return (value is bool result && result) ? "OK" : "FAILED";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Report date (ReportEntry.Date) -> "dd.MM.yyyy".
    /// </summary>
    public class ResultDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a DateTime, including null, shows as empty text.
            return (value is DateTime date) ? date.ToString("dd.MM.yyyy") : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
