using System;
using Xamarin.Forms;

namespace EarPhone
{
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        /// <summary>
        /// Keeps delivering a touch's later events to this element once it has begun here.
        /// </summary>
        public bool Capture { set; get; }

        // Invoked when the effect has to communicate back to the RoutingEffect
        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }

        /// <summary>
        /// The effect name has to match the resolution group and export name of the platform
        /// effect, or the effect is not attached.
        /// </summary>
        public TouchEffect() : base("XamarinDocs.TouchEffect")
        {

        }
    }

    //参数类型，包含触摸活动和触摸点
    public class TouchActionEventArgs : EventArgs
    {
        /// <summary>
        /// Location is in the coordinates passed in by the platform effect.
        /// </summary>
        public TouchActionEventArgs(TouchActionType type, Point location)
        {
            Type = type;
            Location = location;
        }
        public TouchActionType Type { private set; get; }
        public Point Location { private set; get; }
    }
}
