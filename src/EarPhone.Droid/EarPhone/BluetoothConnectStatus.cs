namespace EarPhone
{
    /// <summary>
    /// 蓝牙连接状态
    /// </summary>
    public enum BluetoothConnectStatus
    {
        /// <summary>
        /// 一体式
        /// </summary>
        AllInOne,

        /// <summary>
        /// 音频连接
        /// </summary>
        Audio,

        /// <summary>
        /// 控制连接
        /// </summary>
        Control,

        /// <summary>
        /// 完成
        /// </summary>
        Done
    }
}
