namespace EarPhone
{
    /// <summary>
    /// 降噪模式
    /// </summary>
    public enum EnvMode
    {
        /// <summary>
        /// 最大降噪
        /// </summary>
        AncMax = 0x00,

        /// <summary>
        /// 地铁降噪
        /// </summary>
        AncSubway = 0x01,

        /// <summary>
        /// 街道降噪
        /// </summary>
        AncStreet = 0x02,

        /// <summary>
        /// 办公降噪
        /// </summary>
        AncOffice = 0x03,

        /// <summary>
        /// 人声通透
        /// </summary>
        AncOff = 0x04,

        /// <summary>
        /// 音乐放大
        /// </summary>
        Amp = 0x05,
    }
}
