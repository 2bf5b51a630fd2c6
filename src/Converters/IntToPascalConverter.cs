using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalleDex.Converters
{
    /// <summary>
    /// A pressure in pascal as text, e.g. 120 gives "120 Pa".
    /// </summary>
    public class IntToPascalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("{0} Pa", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
