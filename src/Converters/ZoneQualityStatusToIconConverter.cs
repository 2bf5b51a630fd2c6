using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZalleDex.Converters
{
    /// <summary>
    /// The icon of an air quality (Constants.ZoneQualityStatus) from its ImageSource attribute.
    /// It is also its own markup extension, so XAML can write Converter={local:ZoneQualityStatusToIconConverter}.
    /// </summary>
    public class ZoneQualityStatusToIconConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as Enum)?.ToImage();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
