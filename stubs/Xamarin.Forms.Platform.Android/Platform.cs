// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): the activity
// that loads the app, the modal stack with Appearing and Disappearing as Android sends them, and
// the text screen: what the page on top shows, and taps and touches on its views.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            this.application = application;
            PhonePlatform.Current = new PhonePlatform(application);
            application.SendStart();
        }

        public override void OnBackPressed()
        {
            if (PhonePlatform.Current?.HandleBackPressed() == true)
            {
                return;
            }
            base.OnBackPressed();
        }

        protected override void OnStop()
        {
            application?.SendSleep();
        }
    }

    /// <summary>The stand-in phone's platform: the modal stack and the screen's commands.</summary>
    public class PhonePlatform : INavigation
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        readonly Application application;
        readonly List<Page> modals = new List<Page>();

        public static PhonePlatform Current { get; internal set; }

        internal PhonePlatform(Application application)
        {
            this.application = application;
            application.NavigationProxy.Inner = this;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) =>
            {
                var answers = alert.Accept == null ? new[] { "no" } : new[] { "yes", "no" };
                var buttons = "[" + (alert.Accept == null ? "" : "yes: " + alert.Accept + ", ") + "no: " + alert.Cancel + "]";
                StandIn.Phone.Ask(alert.Title + ": " + alert.Message + " " + buttons, answers, a => alert.SetResult(a == "yes"));
            });
            Present(application.MainPage, null);
        }

        public Page TopPage => modals.LastOrDefault() ?? application.MainPage;

        public IReadOnlyList<Page> ModalStack => modals;
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>As on Android, the page is on the stack at once and appears when its animation has run.</summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            ((IPageController)TopPage).SendDisappearing();
            // The animated argument is ignored. The new page is added at once, and its Appearing
            // comes in a later posted step in either case, whereas Android animates the page only
            // when animated is true.
            modals.Add(page);
            var shown = new TaskCompletionSource<bool>();
            Present(page, () => shown.SetResult(true));
            return shown.Task;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>As on Android, the page leaves the stack at once and the one below appears when the animation has run.</summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
            {
                return Task.FromException<Page>(new InvalidOperationException("PopModalAsync failed because modal stack is currently empty."));
            }
            // Here too animated is ignored. The popped page gets Disappearing at once, and the
            // page below gets Appearing in a later posted step, with the task finishing there.
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            ((IPageController)page).SendDisappearing();
            var popped = new TaskCompletionSource<Page>();
            StandIn.Phone.Post(() =>
            {
                StandIn.Phone.Print("[page] " + TopPage.GetType().Name);
                ((IPageController)TopPage).SendAppearing();
                popped.SetResult(page);
            });
            return popped.Task;
        }

        public Task PushAsync(Page page) => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        public Task PushAsync(Page page, bool animated) => PushAsync(page);
        public Task<Page> PopAsync() => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");
        public Task<Page> PopAsync(bool animated) => PopAsync();
        public Task PopToRootAsync() => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");
        public Task PopToRootAsync(bool animated) => PopToRootAsync();
        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");
        public void RemovePage(Page page) => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");

        void Present(Page page, Action shown)
        {
            Render(page);
            page.DescendantAdded += (s, e) =>
            {
                if (e.Element is VisualElement added)
                {
                    Render(added);
                }
            };
            page.Layout(new Rectangle(0, 0, StandIn.Phone.WidthPixels / StandIn.Phone.Density, StandIn.Phone.HeightPixels / StandIn.Phone.Density));
            StandIn.Phone.Post(() =>
            {
                if (TopPage == page)
                {
                    StandIn.Phone.Print("[page] " + page.GetType().Name);
                    ((IPageController)page).SendAppearing();
                }
                shown?.Invoke();
            });
        }

        /// <summary>Gives the element and its descendants their renderers.</summary>
        static void Render(VisualElement element)
        {
            if (!renderers.TryGetValue(element, out _))
            {
                var renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, Forms.Context) ?? new DefaultRenderer(Forms.Context);
                renderers.Add(element, renderer);
                element.IsPlatformEnabled = true;
                renderer.SetElement(element);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>())
            {
                Render(child);
            }
        }

        internal bool HandleBackPressed()
        {
            return modals.Count > 0 && TopPage.SendBackButtonPressed();
        }

        internal static Size DrawableSize(ImageSource source)
        {
            var path = DrawablePath(source);
            if (path == null || !File.Exists(path))
            {
                return Size.Zero;
            }
            using (var stream = File.OpenRead(path))
            {
                var header = new byte[24];
                stream.Read(header, 0, 24);
                return new Size((header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19], (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23]);
            }
        }

        static string DrawablePath(ImageSource source)
        {
            var file = (source as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file))
            {
                return null;
            }
            return Path.Combine(StandIn.Phone.AppDir, "Droid", "Resources", "drawable", Path.HasExtension(file) ? file : file + ".png");
        }

        // The screen

        /// <summary>What the user sees: the page on top, its visible elements by depth, and any open dialog or prompt.</summary>
        public string Show()
        {
            var text = new StringBuilder();
            var names = new Dictionary<object, string>();
            Describe(TopPage, 0, names, text);
            foreach (var dialog in StandIn.Phone.Dialogs)
            {
                text.AppendLine("[dialog] " + DescribeNative(dialog.ContentView));
            }
            var question = StandIn.Phone.CurrentQuestion;
            if (question != null)
            {
                text.AppendLine("[prompt] " + question);
            }
            return text.ToString().TrimEnd();
        }

        static string DescribeNative(AView view)
        {
            var group = view as global::Android.Views.ViewGroup;
            var self = view.GetType().Name + (view.IdName == null ? "" : " #" + view.IdName) + (view is global::Android.Widget.TextView tv && tv.Text != null ? " \"" + tv.Text + "\"" : "");
            return group == null ? self : self + " [" + string.Join(", ", group.Children.Select(DescribeNative)) + "]";
        }

        static void CollectNames(object root, Dictionary<object, string> names)
        {
            foreach (var field in root.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.GetCustomAttribute<GeneratedCodeAttribute>()?.Tool?.Contains("XamlG") == true)
                {
                    var value = field.GetValue(root);
                    if (value != null && !names.ContainsKey(value))
                    {
                        names[value] = field.Name;
                    }
                }
            }
        }

        static bool OnScreen(VisualElement element)
        {
            if (!element.IsVisible)
            {
                return false;
            }
            var bounds = element.Bounds;
            for (var parent = element.Parent as VisualElement; parent != null; parent = parent.Parent as VisualElement)
            {
                bounds = new Rectangle(bounds.X + parent.X, bounds.Y + parent.Y, bounds.Width, bounds.Height);
            }
            return bounds.Right > 0 && bounds.X < StandIn.Phone.WidthPixels / StandIn.Phone.Density;
        }

        static void Describe(Element element, int depth, Dictionary<object, string> names, StringBuilder text)
        {
            CollectNames(element, names);
            var line = new StringBuilder(new string(' ', depth * 2)).Append(element.GetType().Name);
            if (names.TryGetValue(element, out var name))
            {
                line.Append(" #").Append(name);
            }
            var label = TextOf(element);
            if (label != null)
            {
                line.Append(" \"").Append(label).Append('"');
            }
            if (element is Image image && image.Source != null)
            {
                var path = DrawablePath(image.Source);
                line.Append(" [").Append((image.Source as FileImageSource)?.File ?? image.Source.ToString()).Append(path != null && File.Exists(path) ? "]" : " MISSING]");
            }
            var ve = (VisualElement)element;
            if (!ve.IsEnabled)
            {
                line.Append(" (disabled)");
            }
            if (ve.Effects.Count > 0 || (!(element is Label) && !(element is Image) && ((IElementController)element).LogicalChildren.Count == 0))
            {
                line.Append(" @").Append(ve.X).Append(',').Append(ve.Y).Append(' ').Append(ve.Width).Append('x').Append(ve.Height);
            }
            if (ve.Rotation != 0)
            {
                line.Append(" turned ").Append(ve.Rotation.ToString("0"));
            }
            if (element is SkiaSharp.Views.Forms.SKCanvasView canvas)
            {
                line.Append(" drawn ").Append(canvas.DrawnPixels).Append(" px");
            }
            text.AppendLine(line.ToString());
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().Where(OnScreen))
            {
                Describe(child, depth + 1, names, text);
            }
        }

        static string TextOf(Element element)
        {
            switch (element)
            {
                case Label label: return label.Text ?? label.FormattedText?.ToString();
                case Button button: return button.Text;
                case Page page: return page.Title;
                case Slider slider: return slider.Value.ToString("0.##");
                case ProgressBar bar: return bar.Progress.ToString("0.##");
                default: return null;
            }
        }

        /// <summary>The visible element named name (x:Name, its text, or its image's file), or null.</summary>
        public VisualElement Find(string name)
        {
            var names = new Dictionary<object, string>();
            return Find(TopPage, name, names);
        }

        static VisualElement Find(VisualElement element, string name, Dictionary<object, string> names)
        {
            CollectNames(element, names);
            if ((names.TryGetValue(element, out var n) && n == name) || TextOf(element) == name || ((element as Image)?.Source as FileImageSource)?.File == name)
            {
                return element;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.OfType<VisualElement>().Where(OnScreen))
            {
                var found = Find(child, name, names);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>A tap as Android delivers it: a button's click, else the nearest tap gesture recognizer.</summary>
        public string Tap(string name)
        {
            foreach (var dialog in StandIn.Phone.Dialogs.ToList())
            {
                var view = FindNative(dialog.ContentView, name);
                if (view != null)
                {
                    view.PerformClick();
                    return null;
                }
            }
            var element = Find(name);
            if (element == null)
            {
                return "no visible element " + name;
            }
            for (var e = element; e != null; e = e.Parent as VisualElement)
            {
                if (!e.IsEnabled)
                {
                    return name + " is disabled";
                }
            }
            if (element is Button button)
            {
                ((IButtonController)button).SendClicked();
                return null;
            }
            for (var e = element as View; e != null; e = e.Parent as View)
            {
                var tap = e.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                if (tap != null)
                {
                    tap.SendTapped(e);
                    return null;
                }
            }
            return name + " takes no tap";
        }

        static AView FindNative(AView view, string name)
        {
            if (view == null)
            {
                return null;
            }
            if (view.IdName == name || (view is global::Android.Widget.TextView tv && tv.Text == name))
            {
                return view;
            }
            return (view as global::Android.Views.ViewGroup)?.Children.Select(c => FindNative(c, name)).FirstOrDefault(v => v != null);
        }

        AView touchTarget;

        /// <summary>A native touch on the element's native view at (x, y) in Forms units.</summary>
        public string Touch(string name, string action, double x, double y)
        {
            var element = Find(name);
            if (element == null || !renderers.TryGetValue(element, out var renderer))
            {
                return "no visible element " + name;
            }
            var native = ((INativeViewHolder)renderer).NativeView;
            if (native is global::Android.Widget.SeekBar seekBar)
            {
                seekBar.Width = (int)(element.Width * StandIn.Phone.Density);
            }
            var motion = action == "down" ? global::Android.Views.MotionEventActions.Down : action == "move" ? global::Android.Views.MotionEventActions.Move : global::Android.Views.MotionEventActions.Up;
            // As on Android, a touch's later events go only to the view that handled its down event.
            if (motion != global::Android.Views.MotionEventActions.Down && native != touchTarget)
            {
                return name + " did not handle the touch's down event";
            }
            bool handled = native.DispatchTouchEvent(new global::Android.Views.MotionEvent(motion, (float)(x * StandIn.Phone.Density), (float)(y * StandIn.Phone.Density)));
            if (motion != global::Android.Views.MotionEventActions.Move)
            {
                touchTarget = motion == global::Android.Views.MotionEventActions.Down && handled ? native : null;
            }
            return null;
        }
    }
}
