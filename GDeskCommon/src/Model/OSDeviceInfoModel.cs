namespace G.DeskCommon.Model
{
    /// <summary>
    /// Lower-case property names are kept as they stand, because serialized output would follow
    /// them.
    /// </summary>
    public class OSDeviceInfoModel
    {
        /// <summary>
        /// 机器硬件型号
        /// </summary>
        public string hardware { get; set; }
        /// <summary>
        /// 机器设备名称，包括机种版本信息(V1.0~V5.0)
        /// </summary>
        public string deviceType { get; set; }
        /// <summary>
        /// 机台编码
        /// </summary>
        public string deviceId { get; set; }
        /// <summary>
        /// 机台操作系统平台  WIN/OS
        /// </summary>
        public string platform { get; set; }
        /// <summary>
        /// 机台操作系统平台版本号
        /// </summary>
        public string platformVersion { get; set; }
        /// <summary>
        /// 系统软件
        /// </summary>
        public string os { get; set; }
        /// <summary>
        /// 外壳名称
        /// </summary>
        public string appShell { get; set; }
        /// <summary>
        /// 外壳版本号
        /// </summary>
        public string ldcVersion { get; set; }
    }
}
