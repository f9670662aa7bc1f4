/**
 *  Status（ 3）       ASCII _ EOT（0x1B 0x04）
 *   注：传输直到收到打印机响应，否则控制码发送无效。
 *       最大发送次数指的是传输直到打印机应答的最大次数
 *       如果超过该字节数后依旧没有得到响应，为接口失败
 *       数据长度不固定，接口传输完所有状态结束。
 *   Value（ 1）       0(0x30)~31(0x45)
 *
 */

namespace G.DeskCommon.Model
{
    /// <summary>
    /// Result codes shared by callers: 0 means success, the 2xx codes are device or state failures,
    /// 301 is a command support failure, and the 52x codes are page generation failures.
    /// </summary>
    public static class PrinterStatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static readonly int Success = 0;
        /// <summary>
        /// 未知错误
        /// </summary>
        public static readonly int UnknownError = 200;
        /// <summary>
        /// 打印机无纸
        /// </summary>
        public static readonly int NoPaper = 201;
        /// <summary>
        /// 打印机脱机
        /// </summary>
        public static readonly int Offline = 202;
        /// <summary>
        /// 连接失败
        /// </summary>
        public static readonly int ConnectFailed = 203;
        /// <summary>
        /// 读写文件失败
        /// </summary>
        public static readonly int ReadOrWriteFailed = 204;
        /// <summary>
        /// 盖子未关闭
        /// </summary>
        public static readonly int CoverIsOpen = 205;
        /// <summary>
        /// 获取文件锁超时
        /// </summary>
        public static readonly int LockTimeOut = 206;
        /// <summary>
        /// 打印机未检测到碳带（只有针式打印机才有效）
        /// </summary>
        public static readonly int NoCarbonTape = 207;
        /// <summary>
        /// 打印机正在暂停
        /// </summary>
        public static readonly int Pause = 208;
        /// <summary>
        /// 打印机正在使用中,请稍等片刻再读取状态
        /// </summary>
        public static readonly int Working = 209;
        /// <summary>
        /// 未获得打印机打印控制权限，请先enb_print_control()
        /// </summary>
        public static readonly int NotAvailable = 210;
        /// <summary>
        /// 打印机纸张卡纸，需要退纸后重新设置打印
        /// </summary>
        public static readonly int PaperJam = 211;
        /// <summary>
        /// 打印机不支持站式打印ESC指令 ，请检查打印机型号
        /// </summary>
        public static readonly int NotSupportStandPosESC = 301;
        /// <summary>
        /// 生成页面失败（未知异常）
        /// </summary>
        public static readonly int GeneratePosCodeFailed = 520;
        /// <summary>
        /// 生成页面过程中崩溃（可能是模板数据异常，服务没有接住异常,打印没有进行截图一直等待，C#服务运行崩溃）
        /// </summary>
        public static readonly int GeneratePosCodePageCrashed = 521;
        /// <summary>
        /// pos打印机服务未开启打印功能（bPrintPosEnable == false）
        /// </summary>
        public static readonly int GeneratePosCodeNotFunction = 522;
    }
}
