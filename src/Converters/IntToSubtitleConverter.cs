using System;
using System.Globalization;
using Xamarin.Forms;
using ZalleDex.Resources;

namespace ZalleDex.Converters
{
    /// <summary>
    /// The required flow of an exhaust vent as the subtitle under its name, e.g. "45 m³/h".
    /// </summary>
    public class IntToSubtitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Format(AppResources.WizardStepFlowMeasureFormat, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
