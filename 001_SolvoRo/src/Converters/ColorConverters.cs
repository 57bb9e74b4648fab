using System;
using System.Globalization;
using Xamarin.Forms;

namespace SolvoRo.Converters
{
    /// <summary>
    /// Base of the converters from a flag to one of two colors.
    /// </summary>
    public abstract class BoolToColorConverter : IValueConverter
    {
        readonly Color trueColor;
        readonly Color falseColor;

        protected BoolToColorConverter(string trueColor, string falseColor)
        {
            this.trueColor = Color.FromHex(trueColor);
            this.falseColor = Color.FromHex(falseColor);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value is bool flag && flag) ? trueColor : falseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Device on (Device.IsOn) -> the cold room value colors of Device.
    /// </summary>
    public class DeviceOnOffColorConverter : BoolToColorConverter
    {
        public DeviceOnOffColorConverter() : base("#338ED8", "#666666") { }
    }

    /// <summary>
    /// Firmware more recent than the board's (FirmwareItem.IsRelevant) -> highlighted.
    /// </summary>
    public class FirmwareRelevantColorConverter : BoolToColorConverter
    {
        public FirmwareRelevantColorConverter() : base("#0072CE", "#666666") { }
    }

    /// <summary>
    /// Positive result -> green, otherwise red.
    /// </summary>
    public class ResultTextColorConverter : BoolToColorConverter
    {
        public ResultTextColorConverter() : base("#2E9E3E", "#E3000F") { }
    }

    /// <summary>
    /// Report entry with a chart PDF (ReportEntry.HasPDF) -> action color.
    /// </summary>
    public class ResultPDFPresenceColorConverter : BoolToColorConverter
    {
        public ResultPDFPresenceColorConverter() : base("#66AAE2", "#9C9D9D") { }
    }

    /// <summary>
    /// Program button enabled (ProgramViewModel.ProgramEnabled) -> background color.
    /// </summary>
    public class ProgramButtonBackgroundColorConverter : BoolToColorConverter
    {
        public ProgramButtonBackgroundColorConverter() : base("#FFFFFF", "#FFFFFF") { }
    }

    /// <summary>
    /// Program button enabled (ProgramViewModel.ProgramEnabled) -> text color.
    /// </summary>
    public class ProgramButtonForegroundColorConverter : BoolToColorConverter
    {
        public ProgramButtonForegroundColorConverter() : base("#009FE3", "#888888") { }
    }

    /// <summary>
    /// Program button enabled (ProgramViewModel.ProgramEnabled) -> border color.
    /// </summary>
    public class ProgramButtonBorderColorConverter : BoolToColorConverter
    {
        public ProgramButtonBorderColorConverter() : base("#009FE3", "#888888") { }
    }
}
