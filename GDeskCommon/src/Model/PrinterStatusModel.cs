using System.Collections;

/// <summary>
/// ASCII DLE EOT n
/// 注：传输直到收到打印机响应，否则控制码发送无效。
///                  最大发送次数指的是传输直到打印机应答的最大次数
///                  如果超过该字节数后依旧没有得到响应，为接口失败
///    数据长度不固定，接口传输完所有状态结束。
///    Value（1byte）     0(0x30)~31(0x45)         
/// </summary>

namespace G.DeskCommon.Model
{
    public class PrinterStatusModel
    {
        /// <summary>
        /// 钱箱弹出被触发。这个位会保持在“1”直到钱箱弹出接通、关饱或上一个打印命令或打印命令产生令完成。
        /// </summary>
        public bool DrawerKickOut { get; private set; }
        /// <summary>
        /// 打印机脱机
        /// </summary>
        public bool IsOffline { get; private set; }
        /// <summary>
        /// 打印机等待出错时恢复
        /// </summary>
        public bool WaitingForOnlineRecovery { get; private set; }
        /// <summary>
        /// 打印机正在送纸时
        /// </summary>
        public bool PaperIsBeingFed { get; private set; }

        /// <summary>
        /// Decodes one real-time status byte; only bits 2, 3, 5 and 6 are mapped to flags.
        /// </summary>
        public PrinterStatusModel(byte status)
        {
            BitArray bits = new BitArray(new byte[] { status });
            // Bit indices count from the least significant bit, so a status of 0x08 sets IsOffline
            // alone.
            DrawerKickOut = bits.Get(2);
            IsOffline = bits.Get(3);
            WaitingForOnlineRecovery = bits.Get(5);
            PaperIsBeingFed = bits.Get(6);
        }

    }
}
