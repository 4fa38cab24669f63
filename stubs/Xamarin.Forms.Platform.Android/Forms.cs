// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init sets
// up Device and the registrar as the platform does, on the stand-in phone's main thread.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PhoneDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(StandIn.Phone.WidthPixels, StandIn.Phone.HeightPixels);
            public override Size ScaledScreenSize => new Size(StandIn.Phone.WidthPixels / ScalingFactor, StandIn.Phone.HeightPixels / ScalingFactor);
            public override double ScalingFactor => StandIn.Phone.Density;
        }

        class PhoneTicker : Ticker
        {
            Timer timer;

            protected override void EnableTimer()
            {
                timer = new Timer(_ => StandIn.Phone.Post(() => SendSignals()), null, 0, 32);
            }

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class PhonePlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !StandIn.Phone.IsMainThread;
            public string RuntimePlatform => Device.Android;
            /// <summary>
            /// This is always Light here, whereas the Android platform reads the device's night
            /// mode to report Light or Dark.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action) => StandIn.Phone.Post(action);

            public Ticker CreateTicker() => new PhoneTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
            {
                var bytes = MD5.HashData(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 16;
                    case NamedSize.Large: return 20;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            /// <summary>
            /// This always fails with NotSupportedException, whereas the Android platform downloads
            /// the stream from the URI.
            /// </summary>
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromException<Stream>(new NotSupportedException(uri.ToString()));

            /// <summary>
            /// This throws here, whereas the Android platform returns an isolated storage store for
            /// the app.
            /// </summary>
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => StandIn.Phone.Print("[phone] opens " + uri);

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                StandIn.Phone.PostDelayed(() =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }, interval);
            }

            public void QuitApplication() => StandIn.Phone.Quit();

            /// <summary>Plain rules: labels and buttons by their text, images by their drawable, bars by the width given.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                double width = double.IsInfinity(widthConstraint) ? 360 : widthConstraint;
                switch (view)
                {
                    case Label label:
                        var text = label.Text ?? label.FormattedText?.ToString() ?? "";
                        var lines = Math.Max(1, Math.Ceiling(text.Length * 8 / Math.Max(1, width)));
                        return new SizeRequest(new Size(Math.Min(width, text.Length * 8), lines * 18));
                    case Button button:
                        return new SizeRequest(new Size((button.Text ?? "").Length * 8 + 32, 40));
                    case Image image:
                        var size = Xamarin.Forms.Platform.Android.PhonePlatform.DrawableSize(image.Source);
                        return new SizeRequest(new Size(size.Width / StandIn.Phone.Density, size.Height / StandIn.Phone.Density));
                    case Slider _:
                    case ProgressBar _:
                        return new SizeRequest(new Size(width, view is Slider ? 40 : 4));
                    default:
                        return new SizeRequest(new Size(0, 0));
                }
            }
        }
    }
}
