using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalleDex.Converters
{
    /// <summary>
    /// A fan speed in percent as text, e.g. 60 gives "60%".
    /// </summary>
    public class IntToPercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format("{0}%", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
