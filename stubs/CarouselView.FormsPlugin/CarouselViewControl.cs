// Stand-in for CarouselView.FormsPlugin (a package not served here): a carousel whose items are
// views parented to it, laid out side by side at its size with the one at Position in view; a
// swipe turns it only while swiping is enabled.
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class CarouselViewControl : Layout<View>
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged());
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0,
            propertyChanged: (b, o, n) => ((CarouselViewControl)b).ForceLayout());
        public static readonly BindableProperty IsSwipeEnabledProperty = BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselViewControl), true);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public bool IsSwipeEnabled
        {
            get => (bool)GetValue(IsSwipeEnabledProperty);
            set => SetValue(IsSwipeEnabledProperty, value);
        }

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;

        /// <summary>Stand-in hook: a finger swipe to position; false while swiping is off.</summary>
        public bool Swipe(int position)
        {
            if (!IsSwipeEnabled || position < 0 || position >= Children.Count || position == Position)
            {
                return false;
            }
            Position = position;
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
            return true;
        }

        void OnItemsSourceChanged()
        {
            Children.Clear();
            // Only items that are themselves views are shown, and they become children directly.
            // Any other item is dropped in this stub, whereas the plugin builds each page from an
            // ItemTemplate, which this stub does not declare.
            foreach (var view in ItemsSource?.OfType<View>() ?? Enumerable.Empty<View>())
            {
                Children.Add(view);
            }
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                Children[i].Layout(new Rectangle(x + (i - Position) * width, y, width, height));
            }
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, double.IsInfinity(heightConstraint) ? 640 : heightConstraint));
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public static class CarouselViewRenderer
    {
        public static void Init()
        {
        }
    }
}
