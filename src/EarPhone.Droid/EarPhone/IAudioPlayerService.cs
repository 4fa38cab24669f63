using System;

namespace EarPhone
{
    /// <summary>
    /// Platform audio playback. Times are in milliseconds, matching the msec parameter of SeekTo.
    /// </summary>
    public interface IAudioPlayerService
    {
        /// <summary>
        /// 播放资产
        /// </summary>
        void PlayAsset(string pathToAudioFile);

        /// <summary>
        /// 播放指定路径文件
        /// </summary>
        void Play(string path);

        /// <summary>
        /// 播放
        /// </summary>
        void Play();

        /// <summary>
        /// 暂停
        /// </summary>
        void Pause();

        /// <summary>
        /// 停止
        /// </summary>
        void Stop();

        /// <summary>
        /// 设置音量
        /// </summary>
        /// <param name="left">左声道</param>
        /// <param name="right">右声道</param>
        void SetVolume(float left, float right);

        /// <summary>
        /// 播放状态
        /// </summary>
        bool IsPlaying();

        /// <summary>
        /// 播放指定时间
        /// </summary>
        void SeekTo(int msec);

        /// <summary>
        /// 当前进度
        /// </summary>
        int CurrentPosition();

        /// <summary>
        /// 总时长
        /// </summary>
        int Duration();

        /// <summary>
        /// 播放完成事件
        /// </summary>
        Action OnFinishedPlaying { get; set; }

        /// <summary>
        /// 播放状态改变
        /// </summary>
        Action PlayingChange { get; set; }
    }
}
