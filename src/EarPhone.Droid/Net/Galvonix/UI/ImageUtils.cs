using System.IO;
using System.Threading.Tasks;
using Android.App;
using SkiaSharp;

namespace Net.Galvonix.UI
{
    /// <summary>
    /// Loads the app's drawables as Skia bitmaps. Init must be given the activity first.
    /// </summary>
    public class ImageUtils
    {
        static Activity _activity;

        public static void Init(Activity activity)
        {
            _activity = activity;
        }

        /// <summary>
        /// Decodes the drawable of that file name, e.g. "eq_point.png" is the drawable eq_point,
        /// off the main thread.
        /// </summary>
        public static Task<SKBitmap> BitmapFromNativeFile(string fileName)
        {
            var resources = _activity.Resources;
            int id = resources.GetIdentifier(Path.GetFileNameWithoutExtension(fileName), "drawable", _activity.PackageName);
            return Task.Run(() =>
            {
                using (var stream = resources.OpenRawResource(id))
                {
                    return SKBitmap.Decode(stream);
                }
            });
        }

        /// <summary>
        /// A copy turned by 180 degrees.
        /// </summary>
        public static SKBitmap RotateBitmapUpsideDown(SKBitmap bitmap)
        {
            var rotated = new SKBitmap(bitmap.Width, bitmap.Height);
            using (var canvas = new SKCanvas(rotated))
            {
                canvas.RotateDegrees(180, bitmap.Width / 2f, bitmap.Height / 2f);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return rotated;
        }
    }
}
