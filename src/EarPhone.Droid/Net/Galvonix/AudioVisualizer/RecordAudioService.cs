/*
 * Records mono 16-bit PCM at 44100 Hz from the microphone through Android AudioRecord and hands
 * each filled buffer to AudioDataCaptured subscribers. Start builds a recorder sized to the
 * platform minimum buffer, starts it and runs the read loop. Stop clears keepRecording; the loop
 * then exits, stops and releases its recorder. The class is registered as a Xamarin.Forms
 * dependency for DependencyService lookup.
 */
using System;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Media;

[assembly: Xamarin.Forms.Dependency(typeof(Net.Galvonix.AudioVisualizer.RecordAudioService))]

namespace Net.Galvonix.AudioVisualizer
{
    public class RecordAudioService : IRecordAudioService
    {
        struct _RecordConfig
        {
            public int SampleRate;
            public ChannelIn Channel;
            public Encoding Encoding;
        }

        _RecordConfig RecordConfig = new _RecordConfig()
        {
            SampleRate = 44100,
            Channel = global::Android.Media.ChannelIn.Mono,
            Encoding = global::Android.Media.Encoding.Pcm16bit,
        };

        bool keepRecording = true;
        /// <summary>
        /// One array is reused for every read and passed to handlers, so a handler must copy any
        /// samples it keeps, because the next read overwrites them.
        /// </summary>
        short[] audioBuffer;

        public event EventHandler<short[]> AudioDataCaptured;

        public RecordAudioService()
        {

        }

        public int SampleRate => RecordConfig.SampleRate;

        public bool IsRecording { get; private set; }

        private AudioRecord audioRecord;

        async Task ReadAudioAsync()
        {
            // The loop keeps to the recorder it started with and ends once a later Start has
            // replaced it, so each recorder is stopped and released by its own loop.
            AudioRecord recorder = audioRecord;
            while (keepRecording && recorder == audioRecord)
            {
                try
                {
                    var read = await recorder.ReadAsync(audioBuffer, 0, audioBuffer.Length);
                    AudioDataCaptured?.Invoke(this, audioBuffer);
                }
                catch (Java.Lang.Exception ex)
                {
                    // A Java exception ends the loop, and the recorder is still stopped and
                    // released below.
                    Console.WriteLine(ex.Message);
                    break;
                }
            }
            recorder.Stop();
            recorder.Release();
            // Only the loop that owns the current recorder clears IsRecording, so an older loop
            // finishing after a restart cannot mark the new session as stopped.
            if (recorder == audioRecord)
            {
                IsRecording = false;
            }
        }

        protected async Task StartRecorderAsync()
        {
            // Both flags are set before the recorder exists, so IsRecording reads true as soon as
            // Start is called.
            keepRecording = true;
            IsRecording = true;
            var minBufferSize = global::Android.Media.AudioRecord.GetMinBufferSize(RecordConfig.SampleRate,RecordConfig.Channel, RecordConfig.Encoding);
            Console.WriteLine("min audio buffer size in bytes: " + minBufferSize);
            // GetMinBufferSize counts bytes and each 16-bit sample takes two, so for example 3584
            // bytes gives 1792 shorts.
            audioBuffer = new short[minBufferSize / 2];
            audioRecord = new AudioRecord(
              // Hardware source of recording.
              AudioSource.Mic,
              // Frequency
              RecordConfig.SampleRate,
              // Mono or Stereo
              RecordConfig.Channel,
              // Audio encoding
              RecordConfig.Encoding,
              // Length of the audio clip.
              minBufferSize
            );

            audioRecord.StartRecording();

            await ReadAudioAsync();
        }

        /// <summary>
        /// The task is not awaited: Start returns at the first incomplete await, and the read loop
        /// continues on its own.
        /// </summary>
        public void Start()
        {
            StartRecorderAsync();
        }

        public void Stop()
        {
            // The loop sees the cleared flag only after its pending read returns, so the recorder
            // is released by the loop, not here. This call then blocks the calling thread for 500
            // ms.
            keepRecording = false;
            System.Threading.Thread.Sleep(500);
        }
    }
}
