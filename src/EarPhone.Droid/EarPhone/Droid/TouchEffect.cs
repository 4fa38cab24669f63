/*
 * Android side of a Xamarin.Forms effect. The assembly attributes register it under the id
 * XamarinDocs.TouchEffect. OnAttached finds the shared EarPhone.TouchEffect among the element's
 * effects and subscribes to the native view's Touch event. Each touch is then forwarded to that
 * effect's OnTouchAction, with its point scaled by the display density. OnDetached removes the
 * handler under the same condition that added it.
 */
using System.Linq;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("XamarinDocs")]
[assembly: ExportEffect(typeof(EarPhone.Droid.TouchEffect), "TouchEffect")]

namespace EarPhone.Droid
{
    /// <summary>
    /// Turns the native view's touch events into EarPhone.TouchEffect actions on the element, in
    /// view units (pixels divided by density).
    /// </summary>
    public class TouchEffect : PlatformEffect
    {
        Android.Views.View view;
        EarPhone.TouchEffect libTouchEffect;
        float density;

        protected override void OnAttached()
        {
            // Control is null for layouts that have no native control, so the container view
            // receives the touches instead.
            view = Control ?? Container;
            libTouchEffect = (EarPhone.TouchEffect)Element.Effects.FirstOrDefault(e => e is EarPhone.TouchEffect);
            if (libTouchEffect != null && view != null)
            {
                density = view.Resources.DisplayMetrics.Density;
                view.Touch += OnTouch;
            }
        }

        protected override void OnDetached()
        {
            if (libTouchEffect != null && view != null)
            {
                view.Touch -= OnTouch;
            }
        }

        void OnTouch(object sender, Android.Views.View.TouchEventArgs args)
        {
            MotionEvent motionEvent = args.Event;
            // At density 3, a touch at pixel (300, 150) becomes the point (100, 50).
            Point point = new Point(motionEvent.GetX() / density, motionEvent.GetY() / density);
            // ActionMasked removes the pointer index, so a second finger's PointerDown or
            // PointerUp matches no case and is ignored. Only these four actions reach the shared
            // effect.
            switch (motionEvent.ActionMasked)
            {
                case MotionEventActions.Down:
                    libTouchEffect.OnTouchAction(Element, new TouchActionEventArgs(TouchActionType.Pressed, point));
                    break;
                case MotionEventActions.Move:
                    libTouchEffect.OnTouchAction(Element, new TouchActionEventArgs(TouchActionType.Moved, point));
                    break;
                case MotionEventActions.Up:
                    libTouchEffect.OnTouchAction(Element, new TouchActionEventArgs(TouchActionType.Released, point));
                    break;
                case MotionEventActions.Cancel:
                    libTouchEffect.OnTouchAction(Element, new TouchActionEventArgs(TouchActionType.Cancelled, point));
                    break;
            }
        }
    }
}
