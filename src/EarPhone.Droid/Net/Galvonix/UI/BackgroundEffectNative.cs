/*
 * Android side of the background effect, exported under the BackgroundEffect name. On attach it
 * only clears the native control's padding, and only when the element has a first effect and a
 * native control exists. CreateDrawable builds a rectangle with optional rounded corners, stroke
 * and fill, using dp sizes converted by DensityUtils.
 */
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(Net.Galvonix.UI.BackgroundEffectNative), "BackgroundEffect")]

namespace Net.Galvonix.UI
{
    public class BackgroundEffectNative : PlatformEffect
    {
        public BackgroundEffectNative()
        {

        }

        /// <summary>
        /// Zero or negative sizes and default colors skip that part of the drawable. Example:
        /// radius 8 at density 2 gives 16.5 px. DensityUtils throws if Init has not run.
        /// </summary>
        GradientDrawable CreateDrawable(int CornerRadius, int StrokeWidth, Xamarin.Forms.Color StrokeColor, Xamarin.Forms.Color BgColor)
        {
            var gradientDrawable = new GradientDrawable();
            gradientDrawable.SetShape(ShapeType.Rectangle);
            if (CornerRadius > 0)
            {
                gradientDrawable.SetCornerRadius(DensityUtils.dp2px(CornerRadius));
            }
            if (StrokeWidth > 0 && !StrokeColor.IsDefault)
            {

                gradientDrawable.SetStroke((int)DensityUtils.dp2px(StrokeWidth), StrokeColor.ToAndroid());
            }
            if (!BgColor.IsDefault)
            {
                gradientDrawable.SetColor((int)BgColor.ToAndroid());
            }
            return gradientDrawable;
        }

        #region implemented abstract members of PlatformEffect

        protected override void OnAttached()
        {
            // Reads the element's first attached effect as the BackgorundEffect.
            var backgroundEffect = (BackgorundEffect)Element.Effects.FirstOrDefault();
            if (backgroundEffect == null)
                return;
            if (Control == null)
                return;
            Control.SetPadding(0, 0, 0, 0);
        }

        protected override void OnDetached()
        {

        }
        #endregion
    }
}
