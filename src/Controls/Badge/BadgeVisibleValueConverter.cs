/*
 * Maps a bound value to a boolean, so a badge shows only for non-empty text other than "0".
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace ZalleDex.Controls.Badge
{
    internal class BadgeVisibleValueConverter : IValueConverter
    {
        /// <summary>
        /// Any non-string value, including null, yields false before Equals runs.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // empty strings or "0" will not be displayed
            return !string.IsNullOrEmpty(value as string) && !value.Equals("0");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
