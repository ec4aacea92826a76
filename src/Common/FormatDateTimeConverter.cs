using System;
using System.Globalization;
using Xamarin.Forms;

namespace IxbeLio.Common
{
    /// <summary>
    /// Shows a date and time as text: with the format given as ConverterParameter, or else the
    /// short date and short time ("g") of the culture. A value that is not a date is shown as
    /// its own text.
    /// </summary>
    public class FormatDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string format = parameter as string;
            if (string.IsNullOrWhiteSpace(format))
                format = "g";

            if (value is DateTime)
                return ((DateTime)value).ToString(format, culture);
            if (value is DateTimeOffset)
                return ((DateTimeOffset)value).ToString(format, culture);

            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings (label text) use this converter.
            throw new NotSupportedException();
        }
    }
}
