// Stand-in for the Xamarin.Forms Android platform's renderers (Xamarin.Forms.Platform.Android):
// every element gets its registered renderer or a plain one with a native stand-in view; the
// renderer is the element's effect control provider, so platform effects attach as on Android.
using System;
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

[assembly: ExportRenderer(typeof(Slider), typeof(SliderRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }
        AView View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            return new global::Android.Graphics.Color((byte)(255 * self.R), (byte)(255 * self.G), (byte)(255 * self.B), (byte)(255 * self.A));
        }
    }

    /// <summary>The renderer's native view that touches reach.</summary>
    interface INativeViewHolder
    {
        AView NativeView { get; }
    }

    public abstract class VisualElementRenderer<TElement> : AViewGroup, IVisualElementRenderer, IEffectControlProvider, INativeViewHolder where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        protected VisualElementRenderer() : base(Forms.Context)
        {
        }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public AView View => this;
        internal virtual AView NativeView => this;
        AView INativeViewHolder.NativeView => NativeView;

        /// <summary>
        /// This only swaps the element, raises OnElementChanged and makes itself the effect control
        /// provider. The Xamarin.Forms renderer also follows the element's property changes and
        /// builds renderers for its children, which PhonePlatform.Render does here instead.
        /// </summary>
        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = (TElement)element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
            ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeView == this ? null : NativeView);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        protected ViewRenderer()
        {
        }

        public TNativeView Control { get; private set; }
        internal override AView NativeView => (AView)Control ?? this;

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }
    }

    /// <summary>The plain renderer of an element that registers none: a native view of its own, except for pages and layouts.</summary>
    public class DefaultRenderer : VisualElementRenderer<VisualElement>
    {
        AView control;

        public DefaultRenderer(Context context) : base(context)
        {
        }

        internal override AView NativeView => control ?? this;

        protected override void OnElementChanged(ElementChangedEventArgs<VisualElement> e)
        {
            if (!(e.NewElement is Layout) && !(e.NewElement is Page))
            {
                control = new AView(Context);
            }
            base.OnElementChanged(e);
        }
    }

    public class SliderRenderer : ViewRenderer<Slider, SeekBar>
    {
        public SliderRenderer(Context context) : base(context)
        {
        }

        protected SliderRenderer()
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Slider> e)
        {
            if (Control == null)
            {
                var seekBar = new SeekBar(Context ?? Forms.Context);
                seekBar.StartTrackingTouch += (s, a) => ((ISliderController)Element).SendDragStarted();
                seekBar.StopTrackingTouch += (s, a) => ((ISliderController)Element).SendDragCompleted();
                // The seek bar's Max is left as it is, and every progress change writes
                // Element.Value, whether the user made it or not. The Xamarin.Forms renderer sets
                // Max to 1000 and writes the value only for user changes. For example, Minimum 0,
                // Maximum 10, Max 100 and Progress 50 give Value 5.
                seekBar.ProgressChanged += (s, a) => Element.Value = Element.Minimum + (Element.Maximum - Element.Minimum) * seekBar.Progress / seekBar.Max;
                SetNativeControl(seekBar);
            }
            base.OnElementChanged(e);
        }
    }
}
