namespace EarPhone
{
    /// <summary>
    /// 均衡器类型
    /// </summary>
    public enum EqType
    {
        /// <summary>
        /// 系统均衡器
        /// </summary>
        System = 0x00,

        /// <summary>
        /// 自定义均衡器
        /// </summary>
        Customize = 0x01,

        /// <summary>
        /// 听觉图谱均衡器
        /// </summary>
        Auditory = 0x02,
    }
}
