/*
 * Runs app pieces inside the test process. Start sets the app directory and assembly, runs the
 * phone's Loop on a background thread as the main thread and initialises Xamarin.Forms on that
 * thread. OnMainThread posts work to that loop and blocks until it has run, and Render builds a
 * Forms renderer there. The tests cover the audio player, MyDialog, the recorder's restart, the
 * custom slider renderers, the padding effect and AppVersion's need for Init. Each test reads
 * activity first, which makes sure Start has run.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Android.Media;
using Android.Views;
using Android.Widget;
using EarPhone.Droid;
using Net.Galvonix.AudioVisualizer;
using Net.Galvonix.UI;
using Net.Galvonix.Xam.Plugin.AppVersion;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace EarPhone.Tests
{
    /// <summary>The pieces no page shows, run in this process on the stand-in phone's main thread.</summary>
    public class PiecesTests
    {
        /// <summary>
        /// Set once by Start and shared by every test in the class.
        /// </summary>
        static readonly Android.App.Activity activity = Start();

        static Android.App.Activity Start()
        {
            StandIn.Phone.AppDir = AppContext.BaseDirectory;
            StandIn.Phone.AppAssembly = typeof(MainActivity).Assembly;
            var activity = new Android.App.Activity();
            // As a background thread the loop does not keep the test host alive once the tests
            // end.
            new Thread(StandIn.Phone.Loop) { IsBackground = true }.Start();
            OnMainThread(() => Forms.Init(activity, null));
            return activity;
        }

        static void OnMainThread(Action action)
        {
            using (var done = new ManualResetEventSlim())
            {
                // The finally sets done even if the action throws, so the caller is not left
                // waiting.
                StandIn.Phone.Post(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>A silent WAV of the given length at 8 kHz.</summary>
        static void WriteWav(string path, int milliseconds)
        {
            // At 8 kHz there are eight samples per millisecond: 400 ms gives 3200 silent samples.
            PhoneSession.WriteWav(path, 8000, new short[8 * milliseconds]);
        }

        static IVisualElementRenderer Render(VisualElement element)
        {
            IVisualElementRenderer renderer = null;
            OnMainThread(() =>
            {
                // Looks up the renderer registered for the element's type and binds it to the
                // element on the main thread.
                renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, activity);
                renderer.SetElement(element);
            });
            return renderer;
        }

        [Fact]
        public void AudioPlayerPlaysPausesSeeksAndFinishes()
        {
            Assert.NotNull(activity);
            var player = DependencyService.Get<IAudioPlayerService>();
            var finished = new ManualResetEventSlim();
            var file = Path.Combine(Path.GetTempPath(), "earphone-tone.wav");
            WriteWav(file, 400);
            player.OnFinishedPlaying = () => finished.Set();
            player.Play(file);
            Assert.True(player.IsPlaying());
            // A 400 ms file reports a duration of 400.
            Assert.Equal(400, player.Duration());
            player.Pause();
            int paused = player.CurrentPosition();
            Thread.Sleep(100);
            // After Pause the position must stay put over 100 ms.
            Assert.Equal(paused, player.CurrentPosition());
            player.Play();
            // Seeking to 350 of 400 leaves 50 ms, so the finished callback should fire well within
            // the two-second wait.
            player.SeekTo(350);
            Assert.True(finished.Wait(2000));
            Assert.False(player.IsPlaying());
            player.Stop();
            // After Stop the duration reads 0.
            Assert.Equal(0, player.Duration());

            // The asset is written under Droid/Assets in the base directory so that PlayAsset
            // finds it by name.
            WriteWav(Path.Combine(AppContext.BaseDirectory, "Droid", "Assets", "tone.wav"), 250);
            player.PlayAsset("tone.wav");
            Assert.Equal(250, player.Duration());
            player.PlayAsset("missing.wav");
            // A missing asset leaves the player stopped.
            Assert.False(player.IsPlaying());
        }

        [Fact]
        public void MyDialogTakesFourFifthsOfTheDisplayAndRaisesOk()
        {
            Assert.NotNull(activity);
            var dialog = new MyDialog(activity);
            bool ok = false;
            dialog.OKBtnClickListener += (s, e) => ok = e;
            OnMainThread(dialog.Show);
            // 864 is four fifths of a 1080-pixel width.
            Assert.Equal(864, dialog.Window.Attributes.Width);
            dialog.FindViewById<Android.Widget.Button>(Resource.Id.yesBtn).PerformClick();
            // OKBtnClickListener hands over a bool, which is true after the yes button is clicked.
            Assert.True(ok);

            var clicks = new ClickCounter();
            var withListener = new MyDialog(activity, clicks);
            OnMainThread(withListener.Show);
            withListener.FindViewById<Android.Widget.Button>(Resource.Id.yesBtn).PerformClick();
            // A dialog built with a click listener sends the yes click to that listener exactly
            // once.
            Assert.Equal(1, clicks.Count);
        }

        class ClickCounter : Java.Lang.Object, Android.Views.View.IOnClickListener
        {
            public int Count;

            public void OnClick(Android.Views.View v)
            {
                Count++;
            }
        }

        [Fact]
        public void RecorderStartedRightAfterStopReleasesTheFirstRecorder()
        {
            Assert.NotNull(activity);
            var recorder = DependencyService.Get<IRecordAudioService>();
            OnMainThread(recorder.Start);
            // The private audioRecord field is read to keep hold of the first recorder.
            var first = (AudioRecord)typeof(RecordAudioService).GetField("audioRecord", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(recorder);
            // Stop and Start run back to back in one main-thread action.
            OnMainThread(() => { recorder.Stop(); recorder.Start(); });
            Thread.Sleep(300);
            // 300 ms later, reading from the first recorder must throw, which shows it was
            // released.
            Assert.Throws<Java.Lang.Exception>(() => first.ReadAsync(new short[1], 0, 1).GetAwaiter().GetResult());
            OnMainThread(recorder.Stop);
        }

        [Fact]
        public void CustomSliderRenderersSetDrawablesAndTurnTrackingIntoTouches()
        {
            Assert.NotNull(activity);
            var anc = new CustomAncSlider();
            string touches = "";
            anc.TouchDown += (s, e) => touches += "down ";
            anc.TouchUp += (s, e) => touches += "up";
            // The renderer is read through dynamic to reach its Control, the SeekBar.
            var seekBar = (SeekBar)((dynamic)Render(anc)).Control;
            Assert.Equal("ic_button.png", seekBar.Thumb.FileName);
            Assert.Equal(Android.Graphics.Color.Transparent, seekBar.ProgressDrawable.ColorFilter);
            seekBar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, 10, 10));
            seekBar.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, 10, 10));
            // A touch down and up on the SeekBar must raise TouchDown and then TouchUp on the
            // Forms slider.
            Assert.Equal("down up", touches);

            var envir = (SeekBar)((dynamic)Render(new CustomEnvirSlider())).Control;
            Assert.Equal("mypro.png", envir.ProgressDrawable.FileName);
            Assert.Equal("ic_button.png", envir.Thumb.FileName);
        }

        [Fact]
        public void BackgroundEffectAttachesAndClearsThePadding()
        {
            Assert.NotNull(activity);
            var slider = new Slider();
            var seekBar = (SeekBar)((dynamic)Render(slider)).Control;
            // The padding is set to 5 on every side before the effect is attached, so a zero total
            // shows that the effect cleared it.
            seekBar.SetPadding(5, 5, 5, 5);
            var effect = new BackgorundEffect();
            OnMainThread(() => slider.Effects.Add(effect));
            Assert.Equal(0, seekBar.PaddingLeft + seekBar.PaddingTop + seekBar.PaddingRight + seekBar.PaddingBottom);
        }

        [Fact]
        public void AppVersionReadsTheManifestOnlyAfterInit()
        {
            var version = new AppVersion();
            // Before Init, reading VersionName throws with this message.
            Assert.Equal("AppVersion not inited", Assert.Throws<Exception>(() => version.VersionName).Message);
            AppVersion.Init(activity);
            // After Init with the activity, both values come back from the app's manifest.
            Assert.Equal(("1.0", "1"), (version.VersionName, version.VersionCode));
        }
    }
}
