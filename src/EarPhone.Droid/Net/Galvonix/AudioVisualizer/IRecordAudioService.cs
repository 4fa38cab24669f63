using System;

namespace Net.Galvonix.AudioVisualizer
{
    /// <summary>
    /// 录制音频服务，用于采集音频
    /// </summary>
    public interface IRecordAudioService
    {
        /// <summary>
        /// 采样率
        /// </summary>
        int SampleRate { get; }

        /// <summary>
        /// 捕获音频数据完成
        /// </summary>
        event EventHandler<short[]> AudioDataCaptured;

        /// <summary>
        /// 开始
        /// </summary>
        void Start();

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();
    }
}
