namespace EarPhone
{
    /// <summary>
    /// 节点数据
    /// </summary>
    internal struct NodeData
    {
        /// <summary>
        /// 模式ID
        /// </summary>
        public int modeId;
        /// <summary>
        /// 节点ID
        /// </summary>
        public int nodeId;
        /// <summary>
        /// 频率值
        /// </summary>
        public int frequency;
        /// <summary>
        /// 增益值
        /// </summary>
        public int gain;
        /// <summary>
        /// q值
        /// </summary>
        public int q;
    }
}
