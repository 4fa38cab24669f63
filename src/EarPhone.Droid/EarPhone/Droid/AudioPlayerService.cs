/*
 * Plays audio for the shared IAudioPlayerService interface on Android, resolved through the
 * Xamarin.Forms DependencyService via the assembly attribute below. PlayAsset and Play(path) both
 * go through PlayMusic, which creates or resets the single MediaPlayer, loads the source and
 * starts it synchronously. The control and query methods then act on that same instance and do
 * nothing or return zero or false while it is null. Audio focus is requested by PlayAsset and by
 * the resuming Play(), and is given back only in Stop, which also releases the player so the next
 * track builds a new one.
 */
using Android.Content;
using Android.Content.Res;
using Android.Media;
using System;
using Xamarin.Forms;
using static Android.Media.AudioManager;

[assembly: Dependency(typeof(EarPhone.Droid.AudioPlayerService))]

namespace EarPhone.Droid
{
    /// <summary>
    /// Android audio playback behind IAudioPlayerService. One MediaPlayer is reused across tracks
    /// until Stop releases it.
    /// </summary>
    public class AudioPlayerService : IAudioPlayerService
    {
        /// <summary>
        /// Null until the first track and again after Stop; every member checks it before use.
        /// </summary>
        private MediaPlayer _mediaPlayer;
        private AudioManager audioManager;
        private MyAudioFocusChangeListener myAudioFocusChangeListener;
        public Action OnFinishedPlaying { get; set; }
        public Action PlayingChange { get; set; }

        public AudioPlayerService()
        {
            // Forms.Context must be available when the service is constructed, since the
            // AudioManager is fetched only once here.
            audioManager = (AudioManager)Forms.Context.GetSystemService(Context.AudioService);
            myAudioFocusChangeListener = new MyAudioFocusChangeListener(this);
        }

        public void Play(string pathToAudioFile)
        {
            PlayMusic(false, pathToAudioFile);
        }

        public void PlayAsset(string FileName)
        {
            // When the focus request is refused nothing is loaded or played.
            AudioFocusRequest audioFocusRequest = audioManager.RequestAudioFocus(myAudioFocusChangeListener, Android.Media.Stream.Music, AudioFocus.Gain);//请求音频焦点
            if (audioFocusRequest == AudioFocusRequest.Granted)
            {
                PlayMusic(true, FileName);
            }
        }

        /// <summary>
        /// 播放音频
        /// </summary>
        /// <param name="isAssetFile">是否为程序集文件</param>
        /// <param name="FileName">文件名</param>
        private void PlayMusic(bool isAssetFile, string FileName)
        {
            if (_mediaPlayer == null)
            {
                _mediaPlayer = new MediaPlayer();
            }
            else
            {
                // Reset puts a used player back in the idle state, which MediaPlayer requires
                // before SetDataSource can be called again.
                _mediaPlayer.Reset();
            }
            AssetFileDescriptor assetsDescriptor = null;
            if (isAssetFile)
            {
                try
                {
                    assetsDescriptor = Forms.Context.Assets.OpenFd(FileName);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error openfd: " + e);
                }

                // If the asset cannot be opened the error is only logged, and the reset player is
                // left idle without starting.
                if (assetsDescriptor == null)
                    return;
                _mediaPlayer.SetDataSource(assetsDescriptor.FileDescriptor, assetsDescriptor.StartOffset, assetsDescriptor.Length);
                // The descriptor is closed right after SetDataSource, once the player holds the
                // source.
                assetsDescriptor.Close();
            }
            else
            {
                _mediaPlayer.SetDataSource(FileName);
            }

            _mediaPlayer.SetVolume(1, 1);
            // The listener captures the OnFinishedPlaying delegate as it is at this moment, so a
            // handler assigned later only applies from the next track.
            _mediaPlayer.SetOnCompletionListener(new MyOnCompletionListener(OnFinishedPlaying));
            // Prepare is synchronous: it blocks the caller until the source is loaded and throws
            // if it cannot be played.
            _mediaPlayer.Prepare();
            _mediaPlayer.Start();
        }

        private void MediaPlayer_Completion(object sender, EventArgs e)
        {
            OnFinishedPlaying?.Invoke();
        }

        public void Pause()
        {
            _mediaPlayer?.Pause();
        }

        public void Play()
        {
            // Resumes the existing player after Pause; after Stop the player is null, so focus can
            // be requested with nothing to start.
            AudioFocusRequest audioFocusRequest = audioManager.RequestAudioFocus(myAudioFocusChangeListener, Android.Media.Stream.Music, AudioFocus.Gain);  //请求音频焦点
            if (audioFocusRequest == AudioFocusRequest.Granted)
            {
                _mediaPlayer?.Start();
            }
        }

        public void Stop()
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.Stop();
                _mediaPlayer.Release();
                // Focus is given back only here, and only when a player exists.
                audioManager.AbandonAudioFocus(myAudioFocusChangeListener);
                _mediaPlayer = null;
            }
        }

        public void SeekTo(int msec)
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.SeekTo(msec);
            }
        }

        /// <summary>
        /// MediaPlayer reports position and duration in milliseconds; both read 0 when there is no
        /// player.
        /// </summary>
        public int CurrentPosition()
        {
            if (_mediaPlayer != null)
            {
                return _mediaPlayer.CurrentPosition;
            }
            return 0;
        }

        public int Duration()
        {
            if (_mediaPlayer != null)
            {
                return _mediaPlayer.Duration;
            }
            Console.WriteLine("======_mediaPlayer=null");
            return 0;
        }

        public void SetVolume(float left, float right)
        {
            if (_mediaPlayer != null)
            {
                _mediaPlayer.SetVolume(left, right);
            }
        }

        public bool IsPlaying()
        {
            if (_mediaPlayer != null)
            {
                return _mediaPlayer.IsPlaying;
            }
            return false;
        }
        #region OnFinish action
        /// <summary>
        /// 播放完成事件处理器
        /// </summary>
        class MyOnCompletionListener : Java.Lang.Object, MediaPlayer.IOnCompletionListener
        {

            private Action action;

            public MyOnCompletionListener(Action action)
            {
                this.action = action;
            }

            public void OnCompletion(MediaPlayer mp)
            {
                action?.Invoke();
            }
        }
        #endregion

        #region 监听MediaPlayer的焦点监听器
        /// <summary>
        /// 监听MediaPlayer的焦点监听器
        /// </summary>
        class MyAudioFocusChangeListener : Java.Lang.Object, IOnAudioFocusChangeListener
        {
            private IAudioPlayerService player;

            public MyAudioFocusChangeListener(IAudioPlayerService player)
            {
                this.player = player;
            }

            /// <summary>
            /// Only permanent loss pauses the player; transient loss and regained focus fall
            /// through and change nothing, so playback is never resumed automatically.
            /// </summary>
            public void OnAudioFocusChange(Android.Media.AudioFocus audioChange)
            {
                switch (audioChange)
                {
                    case AudioFocus.Loss:
                        player.Pause();
                        break;
                }
            }
        }
        #endregion
    }
}
