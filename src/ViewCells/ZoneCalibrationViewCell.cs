/*
 * Builds a zone row from bound data: a horizontal strip with the zone's icon, name and formatted
 * measurement, stacked above a second horizontal strip that has no children. It binds to ZoneIcon,
 * ZoneName and ZoneMeasurementFormatted on the binding context and handles no context changes in
 * code.
 */
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
    public class ZoneCalibrationViewCell:ViewCell
    {
        public ZoneCalibrationViewCell()
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(20, 0, 20, 0)
            };
            // This padding adds to the outer layout's padding, so the row's contents sit 40 units
            // in from each side.
            var zoneStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.Red
            };
            Image zoneImage = new Image();
            zoneImage.VerticalOptions = LayoutOptions.Center;
            zoneImage.HorizontalOptions = LayoutOptions.Start;
            zoneImage.HeightRequest = 30;
            zoneImage.WidthRequest = 30;
            zoneImage.SetBinding(Image.SourceProperty, "ZoneIcon");

            Label zoneName = new Label();
            zoneName.SetBinding(Label.TextProperty,"ZoneName");
            zoneName.FontSize = 25;
            zoneName.FontAttributes = FontAttributes.Bold;
            zoneName.VerticalOptions = LayoutOptions.Center;
            // CenterAndExpand lets the name take the spare width, which pushes the measurement
            // label to the right end.
            zoneName.HorizontalOptions = LayoutOptions.CenterAndExpand;

            Label zoneMeasurementLabel = new Label();
            // Binding to FormattedText needs the context value to be a FormattedString.
            zoneMeasurementLabel.SetBinding(Label.FormattedTextProperty, "ZoneMeasurementFormatted");
            zoneMeasurementLabel.VerticalOptions = LayoutOptions.Center;
            zoneMeasurementLabel.HorizontalOptions = LayoutOptions.End;    

            zoneStack.Children.Add(zoneImage);
            zoneStack.Children.Add(zoneName);
            zoneStack.Children.Add(zoneMeasurementLabel);
            StackLayout helperStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(20, 0, 20, 0),
                BackgroundColor = Color.Yellow
            };
            layout.Children.Add(zoneStack);
            layout.Children.Add(helperStack);
            View = layout;
        }
    }
}
