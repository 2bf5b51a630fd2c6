using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalleDex.Converters
{
    /// <summary>
    /// Shows a number in an Entry and reads the typed text back; empty (or non-numeric) text
    /// gives null, which clears a nullable number and leaves a plain int unchanged.
    /// </summary>
    public class IntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int number;
            if (int.TryParse(value as string, NumberStyles.Integer, culture, out number))
                return number;
            return null;
        }
    }
}
