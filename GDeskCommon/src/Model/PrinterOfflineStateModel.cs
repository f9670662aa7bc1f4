using System.Collections;

/**
 *  Status（ 2）       ASCII FF（0x0C）
 *   注：传输直到收到打印机响应，否则控制码发送无效。
 *       最大发送次数指的是传输直到打印机应答的最大次数
 *       如果超过该字节数后依旧没有得到响应，为接口失败
 *       数据长度不固定，接口传输完所有状态结束。
 *   Value（ 1）       0(0x30)~31(0x45)
 *
 */

namespace G.DeskCommon.Model
{
    public class PrinterOfflineStateModel
    {
        /// <summary>
        /// 盖子揭开不会影响打印机状态。
        /// 如果打印机处于离线状态，状态值反应盖子揭开的事件。
        /// 0:关闭，1:时下开启
        /// </summary>
        public bool CoverIsOpen { get; private set; }
        /// <summary>
        /// 判断在离线时是否有进纸按钮的设定，
        /// 如果在离线时，有进纸按钮的设定，按下进纸按钮，进纸按钮被设置为：1。
        /// 因为进纸按钮按下时，打印机被设置为脱机。
        /// </summary>
        public bool PaperIsBeingFed { get; private set; }
        /// <summary>
        /// 打印机停止之后触发自动收纸
        /// </summary>
        public bool PaperEndStop { get; private set; }
        /// <summary>
        /// 打印机发生可恢复错误
        /// </summary>
        public bool HasError { get; private set; }

        /// <summary>
        /// Decodes one offline status byte; only bits 2, 3, 5 and 6 are read and every other bit is
        /// ignored.
        /// </summary>
        public PrinterOfflineStateModel(byte status)
        {
            // Bit indices count from the least significant bit, so a status of 0x0C sets
            // CoverIsOpen and PaperIsBeingFed.
            BitArray bits = new BitArray(new byte[] { status });
            CoverIsOpen = bits.Get(2);
            PaperIsBeingFed = bits.Get(3);
            PaperEndStop = bits.Get(5);
            HasError = bits.Get(6);
        }

    }
}
