/*
 * Scales a badge's width with the length of its text, starting from the base width given at
 * construction.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace ZalleDex.Controls.Badge
{
    internal class BadgeWidthConverter : IValueConverter
    {
        private readonly double baseWidth;

        /// <summary>
        /// Each character beyond the first adds a third of the base width.
        /// </summary>
        private const double widthRatio = 0.33;

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value as string;
            // Null, non-string, empty or one-character values get the plain base width; for
            // example, base 20 with "123" gives 20 * (1 + 0.33 * 2) = 33.2.
            if (str != null && str.Length > 1)
            {
                // -(1 char) = base; +1 char = base * 1.33; +2 chars = base * 1.66; +3 chars = base * 2
                return baseWidth * (1.0 + widthRatio * (str.Length - 1));
            }

            return baseWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
