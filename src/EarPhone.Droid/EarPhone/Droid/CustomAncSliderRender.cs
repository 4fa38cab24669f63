/*
 * Restyles the Android SeekBar behind CustomAncSlider: the track is hidden and a custom thumb is
 * drawn. The start and end of each drag are forwarded to the shared element's TouchDownEvent and
 * TouchUpEvent.
 */
using EarPhone;
using EarPhone.Droid;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Widget;
using Android.Runtime;
using Java.Lang;
using Android.Graphics;
using Android.Graphics.Drawables;

[assembly: ExportRenderer(typeof(CustomAncSlider), typeof(CustomAncSliderRender))]
namespace EarPhone.Droid
{
    class CustomAncSliderRender : SliderRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Tinting the progress drawable transparent with SrcIn hides the track while
                // leaving the thumb visible.
                Control.ProgressDrawable.SetColorFilter(Android.Graphics.Color.Transparent, PorterDuff.Mode.SrcIn);  //背景色

                Control.SetThumb(this.Resources.GetDrawable(Resource.Mipmap.ic_button));
                Control.ThumbOffset = 0;
                // Padding is in pixels, so the 124 side insets narrow the drag range by a fixed
                // amount on every screen density.
                Control.SetPadding(124, 16, 124, 16);
                Control.SplitTrack = false;

                #region 触摸进度条回调
                var element = (CustomAncSlider)Element;

                //触摸SeekBar开始时事件
                Control.StartTrackingTouch += (sender, args) =>
                {
                    element.TouchDownEvent(this, EventArgs.Empty);  //相当于Down手指按下
                };

                //触摸SeekBar结束后事件
                Control.StopTrackingTouch += (sender, args) =>
                {
                    element.TouchUpEvent(this, EventArgs.Empty);  //相当于Up手指抬起
                };
                #endregion

            }
        }
    }
}
