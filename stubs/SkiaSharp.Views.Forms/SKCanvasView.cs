// Stand-in for SkiaSharp.Views.Forms (the package is not served): a Xamarin.Forms view that draws
// with SkiaSharp into a raster surface of its own size and keeps the last drawing for the screen.
using System;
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

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The last drawing, read by the device to put it on the screen.
        public SKImage Snapshot { get; private set; }

        bool myDrawPending;

        /// <summary>
        /// Asks for a new drawing, which is made on the main thread's next turn, as on a device.
        /// </summary>
        public void InvalidateSurface()
        {
            if (myDrawPending)
            {
                return;
            }
            myDrawPending = true;
            Device.BeginInvokeOnMainThread(Draw);
        }

        void Draw()
        {
            myDrawPending = false;
            int width = (int)Math.Round(Width);
            int height = (int)Math.Round(Height);
            if (width <= 0 || height <= 0)
            {
                return;
            }
            SKImageInfo info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                Snapshot = surface.Snapshot();
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
        }
    }
}
