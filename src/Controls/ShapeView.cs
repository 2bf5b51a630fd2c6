/*
 * Paints with SkiaSharp whenever the surface is invalidated. The change handler of each bindable
 * property calls InvalidateSurface. OnPaintSurface then reads the current values, converts the
 * stroke width from view units to pixels and insets the drawing rectangle by half the stroke. Only
 * after that does it draw the fill and the outline, so the outline stays inside the surface.
 */
using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace ZalleDex.Controls
{
    /// <summary>
    /// A shape drawn to fill the view: a box, a circle, or a circle with a dot of the stroke colour
    /// in its centre (CircleIndicator). It is filled with Color and outlined with StrokeColor,
    /// StrokeWidth units wide, and redrawn when any of them changes.
    /// </summary>
    public class ShapeView : SKCanvasView
    {
        public static readonly BindableProperty ShapeTypeProperty = BindableProperty.Create(nameof(ShapeType), typeof(ShapeType), typeof(ShapeView), ShapeType.Box, propertyChanged: Redraw);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ShapeView), Color.Transparent, propertyChanged: Redraw);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(ShapeView), Color.Transparent, propertyChanged: Redraw);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(ShapeView), 0f, propertyChanged: Redraw);

        public ShapeType ShapeType
        {
            get => (ShapeType)GetValue(ShapeTypeProperty);
            set => SetValue(ShapeTypeProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        /// <summary>
        /// One handler is shared by all four properties; it redraws on any change without comparing
        /// the old and new values.
        /// </summary>
        private static void Redraw(BindableObject bindable, object oldValue, object newValue)
        {
            ((ShapeView)bindable).InvalidateSurface();
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.Transparent);

            // The surface is in pixels, the stroke width in units of the view.
            double width = Width > 0 ? Width : WidthRequest;
            // Pixels per unit is the surface width divided by the view width. For example,
            // StrokeWidth 2 on a view 50 units wide with a 150-pixel surface gives 2 × 150 / 50 =
            // 6 pixels. WidthRequest is used while Width is not yet positive.
            float stroke = StrokeWidth * (float)(e.Info.Width / width);
            var rect = new SKRect(0, 0, e.Info.Width, e.Info.Height);
            // A stroke is centred on its path, so insetting by half keeps the outer edge on the
            // surface. A 6-pixel stroke on a 150-pixel surface spans 3 to 147.
            rect.Inflate(-stroke / 2, -stroke / 2);

            using (var fill = new SKPaint { Style = SKPaintStyle.Fill, Color = ToSKColor(Color), IsAntialias = true })
            using (var outline = new SKPaint { Style = SKPaintStyle.Stroke, Color = ToSKColor(StrokeColor), StrokeWidth = stroke, IsAntialias = true })
            {
                if (ShapeType == ShapeType.Box)
                {
                    canvas.DrawRect(rect, fill);
                    // The outline is skipped at zero width, because a zero-width stroke paint
                    // still draws a hairline in Skia.
                    if (stroke > 0)
                        canvas.DrawRect(rect, outline);
                    return;
                }

                // The smaller side sets the radius, so the circle fits a view that is not square
                // and stays centred in it.
                float radius = Math.Min(rect.Width, rect.Height) / 2;
                canvas.DrawCircle(rect.MidX, rect.MidY, radius, fill);
                if (stroke > 0)
                    canvas.DrawCircle(rect.MidX, rect.MidY, radius, outline);
                if (ShapeType == ShapeType.CircleIndicator)
                {
                    // The outline paint is switched to fill, so the centre dot, a quarter of the
                    // radius, takes the stroke colour.
                    outline.Style = SKPaintStyle.Fill;
                    canvas.DrawCircle(rect.MidX, rect.MidY, radius / 4, outline);
                }
            }
        }

        private static SKColor ToSKColor(Color color)
        {
            // Forms colour components run from 0 to 1 and are scaled to bytes by truncation; for
            // example, 0.5 gives 127.
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
