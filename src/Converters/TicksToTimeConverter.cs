/*
 * Formats a bound whole number of seconds as minutes and seconds for display; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ZalleDex.Converters
{
    /// <summary>
    /// A count of seconds as minutes and seconds, e.g. 210 gives "03:30".
    /// </summary>
    public class TicksToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed int, or the cast fails.
            var time = TimeSpan.FromSeconds((int)value);
            // Minutes are the truncated TotalMinutes, so they go past 59: 3725 gives 62:05.
            return string.Format("{0:00}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
