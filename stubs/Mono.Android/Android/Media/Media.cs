// Stand-in for Android.Media (Mono.Android): the microphone reads 16-bit mono PCM from the WAV file
// named on the phone's command line, paced in real time and looped (silence when none); the media
// player plays WAV files and assets, timing them from the WAV header.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Android.Media
{
    public enum AudioSource
    {
        Mic = 1,
    }

    public enum ChannelIn
    {
        Mono = 16,
    }

    public enum Encoding
    {
        Pcm16bit = 2,
    }

    public enum Stream
    {
        Music = 3,
    }

    public enum AudioFocus
    {
        Gain = 1,
        Loss = -1,
    }

    public enum AudioFocusRequest
    {
        Failed = 0,
        Granted = 1,
    }

    /// <summary>Reads the data chunk of a PCM WAV file: its format and samples.</summary>
    static class Wav
    {
        public static byte[] Read(string path, out int sampleRate, out int channels)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                sampleRate = 44100;
                channels = 1;
                reader.ReadBytes(12);
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    var id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    if (id == "fmt ")
                    {
                        var fmt = reader.ReadBytes(size);
                        channels = BitConverter.ToInt16(fmt, 2);
                        sampleRate = BitConverter.ToInt32(fmt, 4);
                    }
                    else if (id == "data")
                    {
                        return reader.ReadBytes(size);
                    }
                    else
                    {
                        reader.ReadBytes(size);
                    }
                }
                return new byte[0];
            }
        }
    }

    public class AudioRecord : Java.Lang.Object
    {
        readonly int sampleRate;
        short[] samples;
        int position;
        Stopwatch clock;
        long delivered;

        /// <summary>
        /// The source, channel setting, format and buffer size are all ignored, whereas Android's
        /// AudioRecord configures the recorder from them and can be left uninitialised when they
        /// are not supported.
        /// </summary>
        public AudioRecord(AudioSource audioSource, int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat, int bufferSizeInBytes)
        {
            sampleRate = sampleRateInHz;
        }

        /// <summary>A tenth of a second of 16-bit mono samples.</summary>
        public static int GetMinBufferSize(int sampleRateInHz, ChannelIn channelConfig, Encoding audioFormat)
        {
            // This is a fixed tenth of a second at the given rate, whereas Android's value depends
            // on the device and is an error code for unsupported parameters.
            return sampleRateInHz / 10 * 2;
        }

        public void StartRecording()
        {
            samples = new short[0];
            if (StandIn.Phone.MicFile != null)
            {
                var bytes = Wav.Read(StandIn.Phone.MicFile, out _, out _);
                samples = new short[bytes.Length / 2];
                Buffer.BlockCopy(bytes, 0, samples, 0, samples.Length * 2);
            }
            clock = Stopwatch.StartNew();
        }

        public async Task<int> ReadAsync(short[] audioData, int offsetInShorts, int sizeInShorts)
        {
            if (clock == null)
            {
                throw new Java.Lang.Exception("startRecording() called on an uninitialized AudioRecord.");
            }
            delivered += sizeInShorts;
            var due = TimeSpan.FromSeconds((double)delivered / sampleRate) - clock.Elapsed;
            if (due > TimeSpan.Zero)
            {
                await Task.Delay(due);
            }
            for (int i = 0; i < sizeInShorts; i++)
            {
                audioData[offsetInShorts + i] = samples.Length == 0 ? (short)0 : samples[position++ % samples.Length];
            }
            return sizeInShorts;
        }

        public void Stop()
        {
            clock = null;
        }

        public void Release()
        {
            samples = null;
        }
    }

    public class AudioManager : Java.Lang.Object
    {
        public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
        {
            // Focus is always granted and no listener is ever told of a change, whereas Android
            // can answer Failed and later call the listener with a loss.
            return AudioFocusRequest.Granted;
        }

        public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
        {
            return AudioFocusRequest.Granted;
        }

        public interface IOnAudioFocusChangeListener
        {
            void OnAudioFocusChange(AudioFocus focusChange);
        }
    }

    public class MediaPlayer : Java.Lang.Object
    {
        string path;
        int duration;
        int startPosition;
        Stopwatch playing;
        IOnCompletionListener completion;
        int generation;

        public int Duration => duration;
        public bool IsPlaying => playing != null;
        public int CurrentPosition => Math.Min(duration, startPosition + (int)(playing?.ElapsedMilliseconds ?? 0));

        public void SetDataSource(string path)
        {
            this.path = path;
        }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length)
        {
            // Offset and length are ignored, so the whole file at fd.Path plays, unlike Android,
            // which plays only that byte range.
            path = fd.Path;
        }

        public void SetVolume(float leftVolume, float rightVolume)
        {
        }

        public void SetOnCompletionListener(IOnCompletionListener listener)
        {
            completion = listener;
        }

        public void Prepare()
        {
            var data = Wav.Read(path, out int rate, out int channels);
            duration = (int)(data.Length / 2 / channels * 1000L / rate);
            startPosition = 0;
        }

        public void Start()
        {
            if (playing != null)
            {
                return;
            }
            if (startPosition >= duration)
            {
                startPosition = 0;
            }
            playing = Stopwatch.StartNew();
            int mine = ++generation;
            StandIn.Phone.PostDelayed(() =>
            {
                if (mine == generation && playing != null)
                {
                    startPosition = duration;
                    playing = null;
                    completion?.OnCompletion(this);
                }
            }, TimeSpan.FromMilliseconds(duration - startPosition));
        }

        public void Pause()
        {
            startPosition = CurrentPosition;
            playing = null;
            generation++;
        }

        public void SeekTo(int msec)
        {
            bool wasPlaying = IsPlaying;
            Pause();
            startPosition = Math.Max(0, Math.Min(msec, duration));
            if (wasPlaying)
            {
                Start();
            }
        }

        public void Stop()
        {
            // Android needs Prepare again after Stop before Start will play, whereas here Stop is
            // only a pause, so Start resumes from the stopped position.
            Pause();
        }

        public void Reset()
        {
            Stop();
            path = null;
            duration = 0;
            startPosition = 0;
        }

        public void Release()
        {
            Reset();
        }

        public interface IOnCompletionListener
        {
            void OnCompletion(MediaPlayer mp);
        }
    }
}
