/*
 * Gives the SeekBar behind CustomEnvirSlider its own progress drawable and the same thumb image as
 * the CustomAncSlider renderer, with no touch handling.
 */
using EarPhone;
using EarPhone.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Runtime;
using Android.Graphics;

[assembly: ExportRenderer(typeof(CustomEnvirSlider), typeof(CustomEnvirSliderRender))]
namespace EarPhone.Droid
{
    class CustomEnvirSliderRender : SliderRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Replacing the drawable, rather than tinting it, keeps this track visible.
                Control.ProgressDrawable = this.Resources.GetDrawable(Resource.Mipmap.mypro);
                Control.SetThumb(this.Resources.GetDrawable(Resource.Mipmap.ic_button));
            }
        }
    }
}
