/*
 * CircleImage is a plain Xamarin.Forms Image subclass with no added members, so it behaves exactly
 * like Image in shared code.
 */
using Android.Widget;
using XLabs.Forms.Controls;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace XLabs.Forms.Controls
{
    /// <summary>
    /// Class CircleImage.
    /// </summary>
    public class CircleImage : Xamarin.Forms.Image
    {
        public CircleImage ()
        {
        }
    }
}
