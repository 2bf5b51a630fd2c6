/*
 * Builds a zone list row. Inside a bordered frame, one horizontal strip holds a light icon with an
 * air-quality badge overlaid, the title with an air-quality caption and value, a status control
 * above a mode label, and a detail arrow. Every changing value comes from bindings to the row's
 * context, so the cell keeps no state of its own. Only the row height is computed, once, from
 * screen size and orientation at construction.
 */
using System;
using static ZalleDex.Helpers.Constants;
using Xamarin.Forms;

namespace ZalleDex.ViewCells
{
    public class ZonesViewCell : ViewCell
    {
        public ZonesViewCell()
        {
            // Read once per cell. A cell built before a rotation keeps the height worked out for
            // the old orientation.
            var deviceOrientation = DependencyService.Get<Interfaces.IDeviceOrientation>().GetOrientation();
            // Row height is 15% of one screen dimension: width in landscape, height otherwise. A
            // portrait DisplayScreenHeight of 800 gives 120. The grey differs slightly between iOS
            // and other platforms.
            var superView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 0.15 * (deviceOrientation == Interfaces.DeviceOrientations.Landscape ? App.DisplayScreenWidth : App.DisplayScreenHeight),
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Device.RuntimePlatform == "iOS" ? Color.FromRgb(245, 245, 245) : Color.FromRgb(242, 242, 242)
            };

            var viewContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };

            var zoneImageContainer = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
            };

            var zoneTitleContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing=0,
            };

            var zoneAirQualityStatusImagePadding = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0,
                Margin = new Thickness(0, 0, 0, 5)
            };

            // Fixed 60-wide column with two equal star rows: the status control takes the top half
            // and the mode label the bottom half.
            var zoneSubContainer = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                MinimumWidthRequest = 60,
                WidthRequest = 60,
            };
            zoneSubContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            zoneSubContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });


            // 75 by 75 icon; the badge below is sized and placed from its measured bounds.
            var lightIcon = new Image
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 75,
                HeightRequest = 75
            };
            lightIcon.SetBinding(Image.SourceProperty, "ZoneImage");

            // Fit by width with a two-line limit, so a long zone name is sized to the label's
            // width instead of running past it.
            var titleLabel = new Forms9Patch.Label
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = NornetixColor.Black,
                FontSize = 19, FontAttributes = FontAttributes.Bold,
                Fit = Forms9Patch.LabelFit.Width, Lines = 2,
            };
            titleLabel.AdjustFontSize();
            titleLabel.SetBinding(Forms9Patch.Label.HtmlTextProperty, "Title");

            var zoneAirQualityStatusImage = new Image();
            zoneAirQualityStatusImage.SetBinding(Image.SourceProperty, "AirQualityStatusImage");

            // The caption text is fixed from resources; only the value beneath it is bound,
            // including its colour.
            var zoneAirQualityTitle = new Forms9Patch.Label
            {
                VerticalOptions = LayoutOptions.Center, Text = Resources.AppResources.ZonesViewCellAirQuality, FontSize = 16, TextColor = NornetixColor.TextGray,
                Fit = Forms9Patch.LabelFit.Width, Lines = 1
            };
            zoneAirQualityTitle.AdjustFontSize();
            var zoneAirQualityValue = new Forms9Patch.Label { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Start, FontSize = 19, FontAttributes = FontAttributes.Bold,
                Fit = Forms9Patch.LabelFit.Width, Lines = 1};
            zoneAirQualityValue.AdjustFontSize();
            zoneAirQualityValue.SetBinding(Label.TextProperty, "AirQuality");
            zoneAirQualityValue.SetBinding(Label.TextColorProperty, "AirQualityColor");

            // Level and status are both bound, so the control redraws when the zone's mode or
            // status changes.
            var zoneStatusBar = new Controls.UserControlButton.UserControlButton
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0,10,0,0)
            };
            zoneStatusBar.SetBinding(Controls.UserControlButton.UserControlButton.UserControlLevelProperty, "ZoneMode");
            zoneStatusBar.SetBinding(Controls.UserControlButton.UserControlButton.StatusProperty, "ZoneStatus");

            var modeLabel = new Forms9Patch.Label() { 
                VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center ,FontSize=12,
                Margin = new Thickness(0, 0, 0, 5), Fit = Forms9Patch.LabelFit.Width, TextColor = NornetixColor.TextGray, Lines = 1,
            };
            modeLabel.AdjustFontSize();

            modeLabel.SetBinding(Label.TextProperty, "ZoneModeText");

            var arrow = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 0)
            };
            arrow.SetBinding(Image.SourceProperty, "DetailImage");

            // The icon sits at the container's own origin, the anchor for the badge's constraints.
            zoneImageContainer.Children.Add(
                    lightIcon,
                    Constraint.RelativeToParent((parent) => { return parent.X; }),
                    Constraint.RelativeToParent((parent) => { return parent.Y; })
                );

            // The badge's size is a quarter of the icon's height. Its X is the icon's X plus half
            // the icon's width plus the badge's own width. Its Y is the icon's Y plus half the
            // badge's height. For a 75 by 75 icon at 0,0, the badge is 18.75 square at X 56.25, Y
            // 9.375, overlapping the icon's upper right.
            zoneImageContainer.Children.Add(
                zoneAirQualityStatusImage,
                Constraint.RelativeToView(lightIcon, (parent, sibling) =>
                {
                    return  sibling.X + 0.5 * sibling.Width + zoneAirQualityStatusImage.Width;
                }),
                Constraint.RelativeToView(lightIcon, (parent, sibling) =>
                {
                    return sibling.Y + 0.5 * zoneAirQualityStatusImage.Height;
                }),
                Constraint.RelativeToView(lightIcon, (parent, sibling) =>
                {
                    return 0.25 * sibling.Height;
                }),
                Constraint.RelativeToView(lightIcon, (parent, sibling) =>
                {
                    return 0.25 * sibling.Height;
                })
                );

            // Badge X and Y read the badge's own Width and Height, which are only known after a
            // layout pass. Laying the container out again when the size changes recomputes the
            // position with real values.
            zoneAirQualityStatusImage.SizeChanged += (object o, EventArgs e) =>
            {
                zoneImageContainer.ForceLayout();
            };


            viewContainer.Children.Add(zoneImageContainer);

            superView.Children.Add(viewContainer);

            zoneTitleContainer.Children.Add(titleLabel);

            zoneAirQualityStatusImagePadding.Children.Add(zoneAirQualityTitle);
            zoneAirQualityStatusImagePadding.Children.Add(zoneAirQualityValue);

            zoneTitleContainer.Children.Add(zoneAirQualityStatusImagePadding);
            
            // Wraps the title column so it takes the strip's spare width, pushing the status grid
            // and arrow to the right.
            var zoneSection2 = new Forms9Patch.StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            zoneSection2.Children.Add(zoneTitleContainer);

            superView.Children.Add(zoneSection2);

            // Column 0 of rows 0 and 1: status control on top, mode text below.
            zoneSubContainer.Children.Add(zoneStatusBar, 0, 0);
            zoneSubContainer.Children.Add(modeLabel, 0, 1);
            

            // Children are added in left-to-right order: icon column, titles, status grid, then
            // the arrow bound to DetailImage.
            superView.Children.Add(zoneSubContainer);

            superView.Children.Add(arrow);

            // The 8 bottom margin spaces rows. Height comes from the strip's HeightRequest, not
            // from the frame.
            View = new Controls.NornetixFrame.NornetixFrame { VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 0, 8), Content = superView };
        }
    }
}
