namespace EarPhone
{
    /// <summary>
    /// 触摸动作类型
    /// </summary>
    public enum TouchActionType
    {
        /// <summary>
        /// 进入
        /// </summary>
        Entered,

        /// <summary>
        /// 按下
        /// </summary>
        Pressed,

        /// <summary>
        /// 移动
        /// </summary>
        Moved,

        /// <summary>
        /// 释放
        /// </summary>
        Released,

        /// <summary>
        /// 退出
        /// </summary>
        Exited,

        /// <summary>
        /// 取消
        /// </summary>
        Cancelled
    }

    /// <summary>
    /// 触摸动作事件代理
    /// </summary>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
