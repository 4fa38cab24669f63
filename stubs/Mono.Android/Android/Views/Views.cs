// Stand-in for Android.Views and Android.Widget (Mono.Android): native views with touch events and
// click listeners, the window and display, and the SeekBar and Button the app customises.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        readonly float y;

        /// <summary>A one-finger event at (x, y) in pixels of its view.</summary>
        public MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;

        public float GetX() => x;

        public float GetY() => y;
    }

    public enum StatusBarVisibility
    {
        Visible = 0,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
    }

    [Flags]
    public enum WindowManagerFlags
    {
        TranslucentStatus = 0x4000000,
        DrawsSystemBarBackgrounds = int.MinValue,
    }

    public class View : Java.Lang.Object
    {
        IOnClickListener clickListener;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Id { get; set; }
        /// <summary>Stand-in hook: the id's name in the layout that declared it.</summary>
        public string IdName { get; set; }
        public virtual Android.Content.Res.Resources Resources => (Context ?? (Context)Android.App.Activity.Current)?.Resources;
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public event EventHandler<TouchEventArgs> Touch;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
        }

        public bool PerformClick()
        {
            clickListener?.OnClick(this);
            return clickListener != null;
        }

        /// <summary>Delivers a touch as the display does; true when a listener handled it.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            // Only Touch handlers see the event here, so a down followed by an up never fires the
            // click listener, as Android's own touch handling would for a clickable view.
            var args = new TouchEventArgs(true, e);
            Touch?.Invoke(this, args);
            return Touch != null && args.Handled;
        }

        public virtual View FindViewById(int id) => Id == id ? this : null;

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    /// <summary>
    /// A touch given to a group stays with the group here, whereas Android's ViewGroup passes it on
    /// to the child under the finger.
    /// </summary>
    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => children;

        public void AddView(View child)
        {
            children.Add(child);
        }

        public override View FindViewById(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in children)
            {
                var found = child.FindViewById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public int Width { get; set; } = -2;
        public int Height { get; set; } = -2;
    }

    public class Window : Java.Lang.Object
    {
        WindowManagerLayoutParams attributes = new WindowManagerLayoutParams();

        public View DecorView { get; } = new View(null);
        public WindowManagerFlags Flags { get; private set; }
        public Color StatusBarColor { get; private set; }

        public WindowManagerLayoutParams Attributes
        {
            get => attributes;
            set => attributes = value;
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }
    }

    public class Display : Java.Lang.Object
    {
        public int Width => StandIn.Phone.WidthPixels;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class SeekBar : View
    {
        public SeekBar(Context context) : base(context)
        {
        }

        public Drawable ProgressDrawable { get; set; } = new Drawable();
        public Drawable Thumb { get; private set; }
        public int ThumbOffset { get; set; }
        public bool SplitTrack { get; set; }
        /// <summary>
        /// Android's default maximum for a SeekBar is 100.
        /// </summary>
        public int Max { get; set; } = 1000;
        /// <summary>
        /// Unlike Android's setProgress, setting this from code does not clamp the value to 0..Max.
        /// </summary>
        public int Progress { get; set; }

        public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
        public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
        /// <summary>Stand-in hook: raised when a drag moves the thumb.</summary>
        public event EventHandler ProgressChanged;

        public void SetThumb(Drawable thumb)
        {
            Thumb = thumb;
        }

        /// <summary>A finger drag along the bar: tracking starts on down, moves the thumb, stops on up.</summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            base.DispatchTouchEvent(e);
            if (e.Action == MotionEventActions.Down)
            {
                StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs());
            }
            if (Width > 0)
            {
                Progress = (int)Math.Max(0, Math.Min(Max, Max * (e.GetX() - PaddingLeft) / Math.Max(1, Width - PaddingLeft - PaddingRight)));
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs());
            }
            return true;
        }

        /// <summary>Stand-in hook: the bar's width in pixels, set by the renderer's layout.</summary>
        public int Width { get; set; }

        public class StartTrackingTouchEventArgs : EventArgs
        {
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
        }
    }
}
