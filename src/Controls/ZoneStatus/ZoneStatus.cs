/*
 * Draws a zone's air-quality summary: a grey outlined circle holding two text lines and the
 * colored global status value, with up to three filled small circles for CO2, humidity and
 * temperature overlapping its lower edge. The constructor sizes the big circle from the screen,
 * then adds a small canvas for each status other than None to a RelativeLayout. Constraints on
 * those canvases compute position and diameter from the big circle grid's current bounds. Each
 * canvas paints itself from its bindable status, and a status change invalidates only that canvas.
 */
using System;
using ZalleDex.Helpers;
using ZalleDex.Interfaces;
using ZalleDex.Resources;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using static ZalleDex.Helpers.Constants;

namespace ZalleDex.Controls.ZoneStatus
{
    public class ZoneStatus : Grid
    {
        #region Variables
        /// <summary>
        /// Paints the outlined big circle and its text; it is the only child of _bigCircleGrid,
        /// whose bounds drive every small-circle constraint.
        /// </summary>
        private SKCanvasView _bigCircleCanvas;
        private SKCanvasView _co2Canvas;
        private SKCanvasView _humidityCanvas;
        private SKCanvasView _temperatureCanvas;
        private Grid _bigCircleGrid;
        /// <summary>
        /// Skia stroke width, set once in the constructor; it sets outline thickness and also
        /// shifts radii and text baselines in every paint handler.
        /// </summary>
        private float _strokeWidth;
        /// <summary>
        /// Count of statuses other than None at construction time; the position methods use it to
        /// choose between the centered slot and the side slots, and nothing recomputes it when a
        /// status changes later.
        /// </summary>
        private int _nrSmallCircles;
        #endregion Variables

        #region Properties

        public ZoneQualityStatus GlobalStatus
        {
            set { SetValue(GlobalStatusProperty, value); }
            get { return (ZoneQualityStatus)GetValue(GlobalStatusProperty); }
        }
        public ZoneQualityStatus Co2Status
        {
            set { SetValue(Co2StatusProperty, value); }
            get { return (ZoneQualityStatus)GetValue(Co2StatusProperty); }
        }
        public ZoneQualityStatus HumidityStatus
        {
            set { SetValue(HumidityStatusProperty, value); }
            get { return (ZoneQualityStatus)GetValue(HumidityStatusProperty); }
        }
        public ZoneQualityStatus TemperatureStatus
        {
            set { SetValue(TemperatureStatusProperty, value); }
            get { return (ZoneQualityStatus)GetValue(TemperatureStatusProperty); }
        }
        
        /// <summary>
        /// When true, sizes come from the width alone; when false, from the smaller of width and
        /// height. Both the layout math and the paint handlers read it, so the drawn circles and
        /// their placement follow the same rule.
        /// </summary>
        public bool AdaptToLandscape { get; set; } = true;
        #endregion Properties

        #region Bindables 

        /// <summary>
        /// Each of the four status properties defaults to None and, on change, invalidates only its
        /// own canvas.
        /// </summary>
        public static readonly BindableProperty GlobalStatusProperty =
            BindableProperty.Create(
            "GlobalStatus",
            typeof(ZoneQualityStatus),
            typeof(ZoneStatus),
            defaultValue: ZoneQualityStatus.None,
            propertyChanging: HandleGlobalStatusChanged);

        public static readonly BindableProperty Co2StatusProperty =
            BindableProperty.Create(
            "Co2Status",
            typeof(ZoneQualityStatus),
            typeof(ZoneStatus),
            defaultValue: ZoneQualityStatus.None,
            propertyChanging: HandleCo2StatusChanged);

        public static readonly BindableProperty HumidityStatusProperty =
            BindableProperty.Create(
            "HumidityStatus",
            typeof(ZoneQualityStatus),
            typeof(ZoneStatus),
            defaultValue: ZoneQualityStatus.None,
            propertyChanging: HandleHumidityStatusChanged);

        public static readonly BindableProperty TemperatureStatusProperty =
            BindableProperty.Create(
            "TemperatureStatus",
            typeof(ZoneQualityStatus),
            typeof(ZoneStatus),
            defaultValue: ZoneQualityStatus.None,
            propertyChanging: HandleTemperatureStatusChanged);

        #endregion Bindables

        /// <summary>
        /// Fractions of the big circle grid's reference size used by the layout math: stroke 1.5
        /// percent, small diameter 30 percent less the stroke, big radius 40 percent less the
        /// stroke. bigCircleRadiosFactor is also used when painting, so the drawn big circle and
        /// the small-circle anchors scale alike.
        /// </summary>
        private float strokeWidthFactor = 0.015f;
        private float smallCircleSizeFactor = 0.30f;
        private float bigCircleRadiosFactor = 0.40f;

        private SKColor _bigCircleColor = new SKColor(178, 178, 178);
        private SKColor _bigCircleTextColor = new SKColor(111, 111, 111);

        public ZoneStatus(ZoneQualityStatus co2Status, ZoneQualityStatus humidityStatus, ZoneQualityStatus temperatureStatus, ZoneQualityStatus globalStatus, EventHandler co2TapHandler = null, EventHandler humidityTapHandler = null, EventHandler temperatureTapHandler = null)
        {
            // Read first so the screen dimensions below are taken in landscape order whichever way
            // the device is held.
            var orientation = DependencyService.Get<IDeviceOrientation>().GetOrientation();

            // These setters fire the change handlers before any canvas field is assigned, which is
            // why the handlers invalidate through null-conditional calls.
            Co2Status = co2Status;
            HumidityStatus = humidityStatus;
            TemperatureStatus = temperatureStatus;
            GlobalStatus = globalStatus;
            BackgroundColor = Color.White;

            _nrSmallCircles = GetNbrSmallCircles(co2Status, humidityStatus, temperatureStatus);

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            _bigCircleCanvas = new SKCanvasView();
            _co2Canvas = new SKCanvasView();
            _humidityCanvas = new SKCanvasView();
            _temperatureCanvas = new SKCanvasView();

            // Only the big canvas is hooked here; small canvases get their paint handlers in
            // ConfigureSmallCircle.
            _bigCircleCanvas.PaintSurface += Canvas_PaintSurface;

            var relativeLayout = new RelativeLayout();
            relativeLayout.BackgroundColor = Color.White;

            var screenWidth = orientation == DeviceOrientations.Landscape ? App.DisplayScreenWidth : App.DisplayScreenHeight; //>This is to be sure that is always a landscape size
            var screenHeight = orientation == DeviceOrientations.Landscape ? App.DisplayScreenHeight : App.DisplayScreenWidth; //>This is to be sure that is always a landscape size

            // The larger screen side drives all sizing, e.g. 1280 gives a big canvas of round(0.40
            // * 1280) = 512 units per side.
            var screenSize = Math.Max(screenWidth, screenHeight);

            var factor = App.DisplayScaleFactor;

            var size = (Math.Round(0.40 * screenSize));
            // Half of the 1.5 percent stroke fraction, applied to the screen size times
            // App.DisplayScaleFactor; e.g. screenSize 800 and factor 2 give 0.0075 * 1600 = 12.
            _strokeWidth = (0.015f / 2) * (float)(factor * screenSize);

            _bigCircleGrid = new Grid();
            _bigCircleGrid.BackgroundColor = Color.White;


            _bigCircleCanvas.HeightRequest = size;
            _bigCircleCanvas.WidthRequest = size;
            _bigCircleCanvas.BackgroundColor = Color.White;

            // The grid is centered horizontally using the computed size rather than its measured
            // width, and pinned at the top; width and height constraints are null, so it takes its
            // size from the square canvas inside it. The small-circle Y formulas add no grid Y
            // offset, relying on this zero top.
            relativeLayout.Children.Add(_bigCircleGrid,
                Constraint.RelativeToParent((parent) => { return parent.Width / 2 - (size / 2); }),
                Constraint.RelativeToParent((parent) => { return 0; }),
                null, null
            );

            // A small canvas joins the layout only when its status is not None; the other canvas
            // fields stay created but detached.
            if (co2Status != ZoneQualityStatus.None)
            {
                ConfigureSmallCircle(relativeLayout, _co2Canvas, Canvas_PaintCO2, GetCO2CirclePosition, co2TapHandler);
            }

            if (humidityStatus != ZoneQualityStatus.None)
            {
                ConfigureSmallCircle(relativeLayout, _humidityCanvas, Canvas_PaintHumidity, GetHumidityCirclePosition, humidityTapHandler);
            }

            if (temperatureStatus != ZoneQualityStatus.None)
            {
                ConfigureSmallCircle(relativeLayout, _temperatureCanvas, Canvas_PaintTemperature, GetTemperatureCirclePosition, temperatureTapHandler);
            }

         
            // The constraint lambdas are evaluated during layout, so adding the big canvas to its
            // grid after the small circles are configured is enough for them to see its size.
            this._bigCircleGrid.Children.Add(this._bigCircleCanvas);
            this.Children.Add(relativeLayout);
        }



        #region CanvasDrawing

        /// <summary>
        /// Text size is 30 percent of the canvas reference size; the baseline sits half the text
        /// size below the center, less the stroke, so the label lands near the middle of the
        /// circle.
        /// </summary>
        private void Canvas_PaintTemperature(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var size = (0.30f * GetCanvasWidth(e));

            DrawSmallCircle(e, TemperatureStatus.ToSKColor());

            DrawText(canvas, AppResources.StatusPageRightCircle, size, SKColors.White, true, 0.5f * e.Info.Width, 0.50f * e.Info.Height + 0.50f * size - _strokeWidth);
        }

        /// <summary>
        /// Same layout as the temperature circle but with a smaller 20 percent text size.
        /// </summary>
        private void Canvas_PaintHumidity(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var size = (0.20f * GetCanvasWidth(e));

            DrawSmallCircle(e, HumidityStatus.ToSKColor());

            DrawText(canvas, AppResources.StatusPageMiddleCircle, size, SKColors.White, true, 0.5f * e.Info.Width, 0.50f * e.Info.Height + 0.50f * size - _strokeWidth);
        }

        /// <summary>
        /// The first label is shifted left of center to 45 percent of the width; the second, at
        /// half its size, is drawn to its right and lower, with its baseline 0.8 of the main size
        /// below center.
        /// </summary>
        private void Canvas_PaintCO2(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var size = (0.30f * GetCanvasWidth(e));
            var labelSize = 0.50f * size;

            DrawSmallCircle(e, Co2Status.ToSKColor());

            DrawText(canvas, AppResources.StatusPageLeftCircle, size, SKColors.White, true, (0.45f * e.Info.Width), 0.50f * e.Info.Height + 0.50f * size - _strokeWidth);
            DrawText(canvas, AppResources.StatusPageLeftCircleBelow, labelSize, SKColors.White, true, (0.55f * e.Info.Width) + labelSize, 0.50f * e.Info.Height + 0.8f * size - _strokeWidth);
        }

        /// <summary>
        /// Example with mainSize 500 and _strokeWidth 10: radius 190, yPos 195, so the stroke's
        /// outer edge touches the top at 195 - 190 - 5 = 0. Text size f is 35, and baselines fall
        /// at yPos - 35, yPos and yPos + 70, the last in the larger, bold, status-colored text.
        /// </summary>
        private void Canvas_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var mainSize = (AdaptToLandscape ? e.Info.Width : Math.Min(e.Info.Width, e.Info.Height));
            var circleRadius = (bigCircleRadiosFactor * mainSize) - _strokeWidth;
            var xPos = 0.5f * e.Info.Width;
            var yPos = circleRadius + (0.5f * _strokeWidth);

            DrawCircle(canvas, _bigCircleColor, null, circleRadius, xPos, yPos);

            var firstTextSize = 0.07f * mainSize;
            var secondTextSize = 1.5f * firstTextSize;

            var circleYPos = yPos - firstTextSize;
            DrawText(canvas, AppResources.StatusPageBigCircleAirQualityText1, firstTextSize, _bigCircleTextColor, false, xPos, circleYPos);
            DrawText(canvas, AppResources.StatusPageBigCircleAirQualityText2, firstTextSize, _bigCircleTextColor, false, xPos, circleYPos + firstTextSize);
            DrawText(canvas, GlobalStatus.ToValue(), secondTextSize, GlobalStatus.ToSKColor(), true, xPos, circleYPos + (2 * secondTextSize));
        }

        /// <summary>
        /// Bindable callbacks are static, so the control is recovered by casting the bindable; the
        /// canvas is invalidated so its paint handler reruns with the new status.
        /// </summary>
        private static void HandleGlobalStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable == null)
            {
                return;
            }

            var graph = (ZoneStatus)bindable;
            graph.GlobalStatus = (ZoneQualityStatus)newValue;
            graph._bigCircleCanvas?.InvalidateSurface();
        }

        /// <summary>
        /// Same pattern as the global handler, repainting only the CO2 canvas.
        /// </summary>
        private static void HandleCo2StatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable == null)
            {
                return;
            }

            var graph = (ZoneStatus)bindable;
            graph.Co2Status = (ZoneQualityStatus)newValue;
            graph._co2Canvas?.InvalidateSurface();
        }

        /// <summary>
        /// Same pattern, repainting only the humidity canvas.
        /// </summary>
        private static void HandleHumidityStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable == null)
            {
                return;
            }

            var graph = (ZoneStatus)bindable;
            graph.HumidityStatus = (ZoneQualityStatus)newValue;
            graph._humidityCanvas?.InvalidateSurface();
        }

        /// <summary>
        /// Same pattern, repainting only the temperature canvas.
        /// </summary>
        private static void HandleTemperatureStatusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable == null)
            {
                return;
            }

            var graph = (ZoneStatus)bindable;
            graph.TemperatureStatus = (ZoneQualityStatus)newValue;
            graph._temperatureCanvas?.InvalidateSurface();
        }

        /// <summary>
        /// All four constraints are recomputed from the big circle grid, so the small canvas is
        /// re-placed whenever the grid is laid out again; width and height use the same diameter,
        /// keeping it square.
        /// </summary>
        private void ConfigureSmallCircle(RelativeLayout relativeLayout, SKCanvasView canvas, EventHandler<SKPaintSurfaceEventArgs> paintEvent, Func<View, Point> positionFunc, EventHandler tapEvent)
        {

            this.SetCanvasConfig(canvas, paintEvent, tapEvent);
            relativeLayout.Children.Add(canvas,
                                        Constraint.RelativeToView(_bigCircleGrid, (parent, bigCanvas) =>
                                        {
                                            return positionFunc(bigCanvas).X;
                                        }),
                                        Constraint.RelativeToView(_bigCircleGrid, (parent, bigCanvas) =>
                                        {
                                            return positionFunc(bigCanvas).Y;
                                        }),
                                        Constraint.RelativeToView(_bigCircleGrid, (parent, bigCanvas) =>
                                        {
                                            return GetSmallCircleDiameter(bigCanvas);
                                        }),
                                        Constraint.RelativeToView(_bigCircleGrid, (parent, bigCanvas) =>
                                        {
                                            return GetSmallCircleDiameter(bigCanvas);
                                        })
            );
        }

        /// <summary>
        /// The stroke is drawn first, then an optional fill whose radius, less half the stroke,
        /// ends at the stroke's inner edge so the two never overlap. The big circle passes a null
        /// fill and gets an outline only.
        /// </summary>
        private void DrawCircle(SKCanvas canvas, SKColor strokeColor, SKColor? fillColor, float radius, float x, float y)
        {
            using (var paint = new SKPaint())
            {
                paint.IsAntialias = true;
                paint.Color = strokeColor;
                paint.IsStroke = true;
                paint.StrokeWidth = _strokeWidth;

                canvas.DrawCircle(x, y, radius, paint);
            }

            if (fillColor.HasValue)
            {
                using (var paint = new SKPaint())
                {
                    paint.IsAntialias = true;
                    paint.Color = fillColor.Value;
                    paint.IsStroke = false;

                    canvas.DrawCircle(x, y, radius - 0.5f * _strokeWidth, paint);
                }
            }
        }

        /// <summary>
        /// Center alignment makes x the horizontal middle of the text; y is its baseline, not its
        /// top.
        /// </summary>
        private void DrawText(SKCanvas canvas, string text, float textSize, SKColor textColor, bool bold, float x, float y)
        {
            using (var paint = new SKPaint())
            {
                paint.TextAlign = SKTextAlign.Center;
                paint.IsAntialias = true;
                paint.FakeBoldText = bold;
                paint.TextSize = textSize;
                paint.Color = textColor;

                canvas.DrawText(text, x, y, paint);
            }
        }
        #endregion CanvasDrawing

        #region CanvasPosition

        /// <summary>
        /// Returns the left edge that centers a small circle under the grid. With width 400: stroke
        /// 6, diameter 114, radius 57, so X + 200 - 57 = X + 143, spanning to X + 257.
        /// </summary>
        private double GetSmallCircleCenterX(View mainCanvas)
        {
            return mainCanvas.X + (mainCanvas.Width / 2) - GetSmallCircleRadius(mainCanvas);
        }

        /// <summary>
        /// Top edge of the center slot, overlapping the big circle's bottom by half a small radius;
        /// with width 400 it is 2 * 154 - 28.5 = 279.5.
        /// </summary>
        private double GetSmallCircleCenterY(View mainCanvas)
        {
            var stroke = 0.5;
            return (2 * GetBigCircleRadius(mainCanvas)) - (stroke * GetSmallCircleRadius(mainCanvas));
        }

        /// <summary>
        /// Top edge of the side slots, a full small radius up from the big circle's bottom; with
        /// width 400 it is 308 - 57 = 251, 28.5 units higher than the center slot.
        /// </summary>
        private double GetSmallCircleSidesY(View mainCanvas)
        {
            return (2 * GetBigCircleRadius(mainCanvas)) - GetSmallCircleRadius(mainCanvas);
        }

        /// <summary>
        /// Left edge of the right slot; with width 400 it is X + 200 + 68.4 = X + 268.4.
        /// </summary>
        private double GetSmallCircleRightX(View mainCanvas)
        {
            var separation = 1.2f;
            return mainCanvas.X + (mainCanvas.Width / 2) + (separation * GetSmallCircleRadius(mainCanvas));
        }

        /// <summary>
        /// Left edge of the left slot; with width 400 it is X + 200 - 182.4 = X + 17.6, so that
        /// circle spans up to X + 131.6.
        /// </summary>
        private double GetSmallCircleLeftX(View mainCanvas)
        {
            var separation = 3.2f;
            return mainCanvas.X + (mainCanvas.Width / 2) - (separation * GetSmallCircleRadius(mainCanvas));
        }

        /// <summary>
        /// Layout-unit counterpart of the radius computed in Canvas_PaintSurface.
        /// </summary>
        private double GetBigCircleRadius(View mainCanvas)
        {
            return (bigCircleRadiosFactor * GetMainCanvasWidth(mainCanvas)) - GetMainCircleStroke(mainCanvas);
        }

        private double GetSmallCircleRadius(View mainCanvas)
        {
            return GetSmallCircleDiameter(mainCanvas) * 0.5;
        }

        private double GetSmallCircleDiameter(View mainCanvas)
        {
            return (smallCircleSizeFactor * GetMainCanvasWidth(mainCanvas)) - GetMainCircleStroke(mainCanvas);
        }

        private double GetMainCircleStroke(View mainCanvas)
        {
            return strokeWidthFactor * GetMainCanvasWidth(mainCanvas);
        }

        /// <summary>
        /// Same choice as GetCanvasWidth, but on the view's layout size instead of the paint
        /// surface's pixel size.
        /// </summary>
        private double GetMainCanvasWidth(View mainCanvas)
        {
            return AdaptToLandscape ? mainCanvas.Width : Math.Min(mainCanvas.Width, mainCanvas.Height);
        }

        /// <summary>
        /// With two circles, humidity takes the left slot when CO2 is absent and the right slot
        /// when it is present; with one or three circles it takes the center slot. A None status
        /// yields the origin.
        /// </summary>
        private Point GetHumidityCirclePosition(View mainCanvas)
        {
            if (HumidityStatus != ZoneQualityStatus.None)
            {
                if (_nrSmallCircles == 2)
                {
                    return Co2Status == ZoneQualityStatus.None ? new Point(GetSmallCircleLeftX(mainCanvas), GetSmallCircleSidesY(mainCanvas)) : new Point(GetSmallCircleRightX(mainCanvas), GetSmallCircleSidesY(mainCanvas));
                }
                return new Point(GetSmallCircleCenterX(mainCanvas), GetSmallCircleCenterY(mainCanvas));
            }
            return new Point();
        }

        /// <summary>
        /// CO2 is centered when it is the only circle and otherwise always takes the left slot.
        /// </summary>
        private Point GetCO2CirclePosition(View mainCanvas)
        {
            if (Co2Status != ZoneQualityStatus.None)
            {
                if (_nrSmallCircles == 1)
                {
                    return new Point(GetSmallCircleCenterX(mainCanvas), GetSmallCircleCenterY(mainCanvas));
                }
                return new Point(GetSmallCircleLeftX(mainCanvas), GetSmallCircleSidesY(mainCanvas));
            }
            return new Point();
        }

        /// <summary>
        /// Temperature is centered when it is the only circle and otherwise always takes the right
        /// slot.
        /// </summary>
        private Point GetTemperatureCirclePosition(View mainCanvas)
        {
            if (TemperatureStatus != ZoneQualityStatus.None)
            {
                if (_nrSmallCircles == 1)
                {
                    return new Point(GetSmallCircleCenterX(mainCanvas), GetSmallCircleCenterY(mainCanvas));
                }
                return new Point(GetSmallCircleRightX(mainCanvas), GetSmallCircleSidesY(mainCanvas));
            }
            return new Point();
        }

        /// <summary>
        /// The radius is half the reference size less half the stroke, and yPos equals half the
        /// reference size, so the white outline's outer edge touches the canvas top; the status
        /// color fills the inside.
        /// </summary>
        private void DrawSmallCircle(SKPaintSurfaceEventArgs e, SKColor backgroundColor)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.White);

            var mainSize = (AdaptToLandscape ? e.Info.Width : Math.Min(e.Info.Width, e.Info.Height));
            var circleRadius = (0.5f * mainSize - 0.5f * _strokeWidth);
            var xPos = 0.5f * e.Info.Width;
            var yPos = (circleRadius + (0.5f * _strokeWidth));

            this.DrawCircle(canvas, SKColors.White, backgroundColor, circleRadius, xPos, yPos);
        }

        /// <summary>
        /// Reference size for text and circles in the small paint handlers, using the same rule as
        /// GetMainCanvasWidth.
        /// </summary>
        private float GetCanvasWidth(SKPaintSurfaceEventArgs e)
        {
            return (AdaptToLandscape ? e.Info.Width : Math.Min(e.Info.Width, e.Info.Height));
        }

        #endregion CanvasPosition

        /// <summary>
        /// A single-tap recognizer is attached only when a handler is supplied; otherwise the
        /// canvas only paints.
        /// </summary>
        void SetCanvasConfig(SKCanvasView canvas, EventHandler<SKPaintSurfaceEventArgs> paintEvent, EventHandler tapEvent)
        {
            canvas.PaintSurface += paintEvent;
            canvas.BackgroundColor = Color.White;
            if (tapEvent != null)
            {
                var tg = new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                };
                canvas.GestureRecognizers.Add(tg);
                tg.Tapped += tapEvent;
            }
        }

        /// <summary>
        /// Each status other than None counts one, so the result ranges from 0 to 3.
        /// </summary>
        int GetNbrSmallCircles(ZoneQualityStatus co2Status, ZoneQualityStatus humidityStatus, ZoneQualityStatus temperatureStatus)
        {
            return IncStatus(co2Status) + IncStatus(humidityStatus) + IncStatus(temperatureStatus);
        }

        int IncStatus(ZoneQualityStatus qlty)
        {
            return qlty == ZoneQualityStatus.None ? 0 : 1;
        }

    }
}
