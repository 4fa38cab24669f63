// Stand-in for SkiaSharp.Views.Forms (a package not served here): an SKCanvasView that paints into
// a real SKSurface of CanvasSize (view size x density) when it is invalidated and has a size.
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
        bool pending;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize { get; private set; }

        /// <summary>Stand-in hook: how many pixels the last paint left not transparent, for the screen.</summary>
        public int DrawnPixels { get; private set; }

        public void InvalidateSurface()
        {
            if (pending)
            {
                return;
            }
            pending = true;
            Device.BeginInvokeOnMainThread(Paint);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        void Paint()
        {
            pending = false;
            var scale = Device.Info.ScalingFactor;
            var info = new SKImageInfo((int)(Width * scale), (int)(Height * scale));
            if (info.Width <= 0 || info.Height <= 0)
            {
                return;
            }
            CanvasSize = new SKSize(info.Width, info.Height);
            using (var surface = SKSurface.Create(info))
            {
                PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
                using (var pixels = surface.PeekPixels())
                {
                    var bytes = pixels.GetPixelSpan();
                    int drawn = 0;
                    for (int i = 3; i < bytes.Length; i += 4)
                    {
                        drawn += bytes[i] != 0 ? 1 : 0;
                    }
                    DrawnPixels = drawn;
                }
            }
        }
    }
}
