// Small replacement for the SkiaSharp.Views.Forms package (no registry serves it): only the members the app calls.
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        /// <summary>The surface size in pixels.</summary>
        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// A view painted with SkiaSharp. InvalidateSurface paints at once into a new raster SKSurface
    /// of the view's size (Width/Height once laid out, else WidthRequest/HeightRequest) times
    /// Device.Info.ScalingFactor (1 without a platform), through PaintSurface; nothing is painted
    /// while that size is empty. The view also paints when it is laid out at a new size, and when
    /// a size request changes before any layout.
    /// </summary>
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public void InvalidateSurface()
        {
            double scale = PixelScale();
            int width = (int)Math.Ceiling((Width > 0 ? Width : WidthRequest) * scale);
            int height = (int)Math.Ceiling((Height > 0 ? Height : HeightRequest) * scale);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                if (surface != null)
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if ((propertyName == WidthRequestProperty.PropertyName || propertyName == HeightRequestProperty.PropertyName)
                && (Width <= 0 || Height <= 0))
                InvalidateSurface();
        }

        static double PixelScale()
        {
            try
            {
                double scale = Device.Info.ScalingFactor;
                return scale > 0 ? scale : 1;
            }
            catch (InvalidOperationException)
            {
                return 1;
            }
        }
    }
}
