/*
 * Builds a calibration screen in code: a system pressure line, an exhaust/intake header and a list
 * of zones. Each list row shows a coloured gradient bar with two pressure readings and a zone
 * image, above a outlined box with the zone's name and detail. The constructor first checks
 * whether the stored calibration is marked invalid and, if so, queues an alert and a jump to
 * system configuration. It then sets the view model, builds the layout and starts an asynchronous
 * item load whose result becomes the list's source. The back button is overridden to stop the
 * running task and push the system chooser page.
 */
using ZalleDex.Controls.MenuLayout;
using ZalleDex.Extensions;
using ZalleDex.Helpers;
using static ZalleDex.Helpers.Constants;
using ZalleDex.Models;
using ZalleDex.Resources;
using ZalleDex.Renderers;
using ZalleDex.ViewModels.StatusAndControl;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Acr.UserDialogs;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Timers;

namespace ZalleDex.Views.StatusAndControl
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationPage : ContentPage
    {
        /// <summary>
        /// Assigned in the constructor before LoadItems runs, because LoadItems writes the loaded
        /// items and the visibility straight into it.
        /// </summary>
        private ListView listView;

        /// <summary>
        /// Returns null until BindingContext is assigned in the constructor, or if the context is
        /// not a CalibrationViewModel, so any use before that point sees null.
        /// </summary>
        CalibrationViewModel ViewModel => (BindingContext as CalibrationViewModel);

        public CalibrationPage()
        {
            InitializeComponent();

            // Only an explicit false triggers the alert; if Calibration is null the comparison is
            // null == false, which is false, so no alert is shown.
            if (NornetixService.Instance.NornetixJSON.Box.Calibration?.CalibIsValid == false)
            {
                // Queued on the main thread, so it runs after the constructor finishes and the
                // page can show the alert; the navigation waits until the alert is dismissed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.CalibrationPagePopupTitle, AppResources.CalibrationPagePopupText, AppResources.CalibrationPagePopupConfirm);
                    await Navigation.ToPageWithoutNavigationBar<SystemConfigurationPage>();
                });
            }

            // Must come before the ListView initializer below, which reads ViewModel.IsBusy and
            // would throw if the context were still unset.
            BindingContext = new CalibrationViewModel();
            var contentScrollView = new ScrollView
            {
                Margin = new Thickness(0, 5, 0, 0)
            };

            // A missing Performance block yields 0, which matches none of the ranges below, so the
            // status label is left without text.
            var PressureStatus = NornetixService.Instance.NornetixJSON.Box.Performance?.PressureTotal ?? 0;

            var gridLayoutStatus = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Spacing = 0
            };

            var pressureStatus = new Forms9Patch.Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(15, 5, 0, 0)
            };

            var pressureZone = new Label
            {
                Text = AppResources.CalibrationPagePressureZone,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 20, 0, 0)
            };

            // The total picks the message: under 150 uses the Ok text, 150 to 250 the Acceptable
            // text, and both 250 to 300 and above 300 use the Bad text; for example 180 gives the
            // Acceptable message with 180 filled in.
            if (PressureStatus > 000 && PressureStatus < 150)
            {
                pressureStatus.Text = string.Format(AppResources.CalibrationPageSystemPressureOk, PressureStatus);
            }
            else if (PressureStatus > 150 && PressureStatus < 250)
            {
                pressureStatus.Text = string.Format(AppResources.CalibrationPageSystemPressureAcceptable, PressureStatus);
            }
            else if (PressureStatus > 250 && PressureStatus < 300)
            {
                pressureStatus.Text = string.Format(AppResources.CalibrationPageSystemPressureBad, PressureStatus);
            }
            else if (PressureStatus > 300)
            {
                pressureStatus.Text = string.Format(AppResources.CalibrationPageSystemPressureBad, PressureStatus);
            }

            gridLayoutStatus.Children.Add(pressureStatus);
            gridLayoutStatus.Children.Add(pressureZone);

            var gridLayoutHeader = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 25
            };

            var exhaustLabel = new Label
            {
                Text = AppResources.CalibrationPageExhaust,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 0, 0, 0)
            };

            var intakeLabel = new Label
            {
                Text = AppResources.CalibrationPageIntake,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Gray,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 15, 0)
            };

            gridLayoutHeader.Children.Add(exhaustLabel);
            gridLayoutHeader.Children.Add(intakeLabel);

            // The factory runs once per created cell, so every row gets its own controls and its
            // own handlers.
            var dataTemplate = new DataTemplate(() =>
            {
                BackgroundColor = Color.Transparent;

                var stacklayout = new StackLayout
                {
                    Padding = new Thickness(5, 0, 5, 0),
                    Spacing = 0
                };

                var ductPressureGradient = new GradientStack
                {
                    Spacing = 0
                };

                var ductPressuregrid = new Grid
                {
                    HeightRequest = 60,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    BackgroundColor = Color.Transparent
                };

                // Each row's canvas draws an outline through Canvas_PaintSurface; it and the
                // name/detail stack share cell 0,0, and because the stack is added later it is
                // drawn over the outline.
                var canvas = new SKCanvasView();
                canvas.PaintSurface += Canvas_PaintSurface;

                var boxName = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(5, 0, 0, 0)
                };

                var boxDetail = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontSize = 12,
                    Margin = new Thickness(5, 0, 0, 0)
                };

                var combineNameAndDetail = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                boxName.AdjustFontSize();
                boxDetail.AdjustFontSize();
                combineNameAndDetail.Children.Add(boxName);
                combineNameAndDetail.Children.Add(boxDetail);
                ductPressuregrid.Children.Add(canvas, 0, 0);
                ductPressuregrid.Children.Add(combineNameAndDetail, 0, 0);


                var ductPressureTitleAndValue = new Grid()
                {
                    HeightRequest = 45,
                    RowSpacing = 0
                };

                var boxUnderDetail = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HeightRequest = 5,
                    BackgroundColor = Color.Transparent
                };

                var leftText = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(10, 0, 0, 0)
                };

                var ductPressureZoneIndication = new Image()
                {
                    Aspect = Aspect.AspectFit,

                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center

                };

                var rightText = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.White,
                    Margin = new Thickness(0, 0, 10, 0)
                };

                // Bindings are by property name string, so the row item must expose PressureOut,
                // ZoneImage, PressureValve, ZoneName and ZoneDetail; a renamed property leaves the
                // text or image empty without an error.
                leftText.SetBinding(Label.TextProperty, "PressureOut");
                ductPressureZoneIndication.SetBinding(Image.SourceProperty, "ZoneImage");
                rightText.SetBinding(Label.TextProperty, "PressureValve");
                boxName.SetBinding(Label.TextProperty, "ZoneName");
                boxDetail.SetBinding(Label.TextProperty, "ZoneDetail");

                // The colours are worked out once the cell is bound to its item, when the labels
                // hold the item's values.
                stacklayout.BindingContextChanged += (sender, args) =>
                {
                // Convert.ToInt32 returns 0 for a null text, which falls into the first colour
                // band, but throws FormatException for text that is not a whole number, such as
                // "12.5".
                int leftVlue = Convert.ToInt32(leftText.Text);
                int rightValue = Convert.ToInt32(rightText.Text);

                // The left reading sets the gradient's start colour in four bands; for example a
                // PressureOut of 180 selects the second colour, and 320 selects the last.
                if (leftVlue < 150)
                {
                    ductPressureGradient.StartColor = Color.FromHex("#3eae29");
                }
                else if (leftVlue > 150 && leftVlue < 250)
                {
                    ductPressureGradient.StartColor = Color.FromHex("#a3bf00");
                }
                else if (leftVlue > 250 && leftVlue < 300)
                {
                    ductPressureGradient.StartColor = Color.FromHex("#ff8100");
                }
                else if (leftVlue > 300)
                {
                    ductPressureGradient.StartColor = Color.FromHex("#ff0000");
                }

                if (rightValue < 150)
                {
                    ductPressureGradient.EndColor = Color.FromHex("#3eae29");
                }
                else if (rightValue > 150 && leftVlue < 250)
                {
                    ductPressureGradient.EndColor = Color.FromHex("#a3bf00");
                }
                else if (rightValue > 250 && leftVlue < 300)
                {
                    ductPressureGradient.EndColor = Color.FromHex("#ff8100");
                }
                else if (rightValue > 300)
                {
                    ductPressureGradient.EndColor = Color.FromHex("#ff0000");
                }
                };




                // Gives a default end colour at cell build time; the BindingContextChanged handler
                // replaces it once an item is bound and a band matches.
                ductPressureGradient.EndColor = Color.Green;

                ductPressureTitleAndValue.Children.Add(leftText);
                // Column 0 holds the left reading, column 1 the zone image and column 2 the right
                // reading, matching the exhaust and intake header labels above the list.
                ductPressureTitleAndValue.Children.Add(ductPressureZoneIndication, 1, 0);
                ductPressureTitleAndValue.Children.Add(rightText, 2, 0);
                ductPressureGradient.Children.Add(ductPressureTitleAndValue);
                stacklayout.Children.Add(ductPressureGradient);
                stacklayout.Children.Add(ductPressuregrid);
                stacklayout.Children.Add(boxUnderDetail);
                return new ViewCell { View = stacklayout };
            });

            listView = new ListView
            {
                ItemTemplate = dataTemplate,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,

                IsVisible = ViewModel.IsBusy,
            };

            // Clearing the selection stops a tapped row staying highlighted; the clear raises
            // ItemSelected again with a null item, and setting null a second time changes nothing.
            listView.ItemSelected += (object o, SelectedItemChangedEventArgs e) =>
            {
                listView.SelectedItem = null;
            };

            var content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            content.Children.Add(gridLayoutStatus);
            content.Children.Add(gridLayoutHeader);
            content.Children.Add(listView);

            contentScrollView.Content = content;
            // Runs after listView is created and the BindingContext is set, both of which
            // LoadItems depends on.
            LoadItems();
            // MenuLayout wraps the scroll view with the page title, colour and installer user
            // type, and becomes the whole page content.
            var layout = new MenuLayout(contentScrollView, this, AppResources.CalibrationPageTitle, Constants.NornetixColor.Black, Constants.PageSegmentUserType.InstallerUser);
            Content = layout;
        }

        /// <summary>
        /// Loads the list once per allowed call: it returns early when there is no view model, no
        /// more items can be loaded, or a load is already in progress.
        /// </summary>
        public async void LoadItems()
        {
            if (ViewModel == null || !ViewModel.CanLoadMore || ViewModel.IsBusy)
            {
                return;
            }

            // Copies the view model's busy flag onto the page's own IsBusy, before and again after
            // the load.
            IsBusy = ViewModel.IsBusy;
            // The loading dialog stays up until the using block ends, that is, until the awaited
            // load has finished and the list has been updated.
            using (UserDialogs.Instance.Loading(AppResources.ApplicationLoading, null, null, true))
            {
                // Replaces the whole ItemsSource with the returned collection rather than
                // appending to it; the list is then shown or hidden according to the view model's
                // IsNotBusy.
                listView.ItemsSource = await ViewModel.ExecuteLoadItems();
                listView.IsVisible = ViewModel.IsNotBusy;
            }

            IsBusy = ViewModel.IsBusy;
        }

        /// <summary>
        /// Called whenever a row's canvas needs repainting; it strokes a 2-pixel black outline of a
        /// fixed 600 by 150 rectangle from the canvas origin, rounding only the two bottom corners
        /// with a radius of 5.
        /// </summary>
        private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var surface = e.Surface;
            var canvas = surface.Canvas;
            var paint = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 2,
                Color = SKColors.Black
            };

            var path = RoundedRect(-0, 0, 600, 150, 5, 5, false, false, true, true);

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Builds a closed rectangle path whose four corners are each rounded with a quadratic
        /// curve or left square, according to the flags.
        /// </summary>
        public static SKPath RoundedRect(float left, float top, float right, float bottom, float rx, float ry, bool tl, bool tr, bool br, bool bl)
        {
            SKPath path = new SKPath();
            // Negative radii are clamped to 0 and radii larger than half the width or height are
            // clamped to that half, so the straight edge lengths computed next are never negative.
            if (rx < 0) rx = 0;
            if (ry < 0) ry = 0;
            float width = right - left;
            float height = bottom - top;
            if (rx > width / 2)
                rx = width / 2;
            if (ry > height / 2)
                ry = height / 2;
            // With the values used by Canvas_PaintSurface (0, 0, 600, 150, radius 5) the straight
            // runs are 600 - 10 = 590 across and 150 - 10 = 140 down.
            float widthMinusCorners = (width - (2 * rx));
            float heightMinusCorners = (height - (2 * ry));

            // Starts on the right edge, ry below the top, then walks left along the top, down the
            // left side, right along the bottom and up the right side; with the values above it
            // goes (600,5), (600,0), (595,0), (5,0), (0,0), (0,5), (0,145), curve to (5,150),
            // (595,150), curve to (600,145), back to (600,5).
            path.MoveTo(right, top + ry);
            if (tr)
                path.RQuadTo(0, -ry, -rx, -ry);//top-right corner
            else
            {
                // A square corner is drawn as two straight segments covering the same ry and rx
                // offsets as the curve, so the path ends at the same point either way.
                path.RLineTo(0, -ry);
                path.RLineTo(-rx, 0);
            }
            path.RLineTo(-widthMinusCorners, 0);
            if (tl)
                path.RQuadTo(-rx, 0, -rx, ry); //top-left corner
            else
            {
                path.RLineTo(-rx, 0);
                path.RLineTo(0, ry);
            }
            path.RLineTo(0, heightMinusCorners);

            if (bl)
                path.RQuadTo(0, ry, rx, ry);//bottom-left corner
            else
            {
                path.RLineTo(0, ry);
                path.RLineTo(rx, 0);
            }

            path.RLineTo(widthMinusCorners, 0);
            if (br)
                path.RQuadTo(rx, 0, rx, -ry); //bottom-right corner
            else
            {
                path.RLineTo(rx, 0);
                path.RLineTo(0, -ry);
            }

            path.RLineTo(0, -heightMinusCorners);

            path.Close();//Given close, last lineto can be removed.

            return path;
        }

        protected override bool OnBackButtonPressed()
        {
            // Stops the shared running task before leaving the page.
            App.RunningTask.Stop();

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Navigates by pushing a new ChooseSystemPage without animation instead of popping
                // this page.
                await Navigation.PushAsync(new ChooseSystemPage(), false);
            });

            // Returning true tells the platform the back press has been handled, so the default
            // back navigation does not also run.
            return true;
        }
    }
}
