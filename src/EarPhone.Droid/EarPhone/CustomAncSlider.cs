/*
 * Slider subclass that adds TouchDown and TouchUp events. The constructor fills the public
 * TouchDownEvent and TouchUpEvent delegates with forwarders, so whatever holds and invokes a
 * delegate raises the matching event with this slider as sender.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;

namespace EarPhone
{
    public class CustomAncSlider : Slider
    {

        public event EventHandler<bool> ScrollStatusChanged;//滑动状态改变监听
        public event EventHandler TouchDown;
        public event EventHandler TouchUp;
        public EventHandler TouchDownEvent;
        public EventHandler TouchUpEvent;
        public CustomAncSlider()
        {
            // The incoming sender and args are ignored. The event is always raised from this
            // slider with EventArgs.Empty.
            TouchDownEvent = (a, b) =>
            {
                TouchDown?.Invoke(this, EventArgs.Empty);
            };

            TouchUpEvent = (a, b) =>
            {
                TouchUp?.Invoke(this, EventArgs.Empty);
            };

        }

    }
}
