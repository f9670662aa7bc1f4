namespace G.DeskCommon
{
    /// <summary>
    /// Zero is Unknown, so a default-initialised value reads as unknown.
    /// </summary>
    public enum NetworkCardType
    {
        /// <summary>
        /// 未知网卡
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// 物理网卡
        /// </summary>
        Physical = 1,

        /// <summary>
        /// 无线网卡
        /// </summary>
        Wireless = 2,

        /// <summary>
        /// 虚拟网卡
        /// </summary>
        Virtual = 3
    }
}
