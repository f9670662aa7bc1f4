/*
 * Decodes a roll-paper sensor status byte into two three-way codes. Bits 2 and 3 give
 * PaperNearEndSensor, and bits 5 and 6 give PaperEndSensor. For each pair, both bits clear gives
 * 0, both set gives 4, and exactly one set gives -1.
 */
using System.Collections;

/**
 *  Status（ 4）       ASCII FS ETX（0x1C 0x03）
 *  
 *  
 *   注：传输直到收到打印机响应，否则控制码发送无效。
 *       最大发送次数指的是传输直到打印机应答的最大次数
 *       如果超过该字节数后依旧没有得到响应，为接口失败
 *       数据长度不固定，接口传输完所有状态结束。
 *   Value（ 1）       0(0x30)~31(0x45)
 *
 */

namespace G.DeskCommon.Model
{
    public class PrinterRollPaperSensorStatusModel
    {
        /// <summary>
        /// 纸支柱光学传感器状态。
        /// 0：打印机有足够的纸。-1：-打印机滚筒纸紧（打印),-1 :打印机滚筒纸部分小于传感器（不打印）；
        /// 4：打印机滚筒纸将近尽（由传感器确定），直到将近尽指示器为纸尽状态
        /// </summary>
        public int PaperNearEndSensor { get; private set; }
        /// <summary>
        /// 卷纸光学传感器状态
        /// 0：打印机有足够的纸。-1：-打印机滚筒纸紧（打印),-1 :打印机滚筒纸部分小于传感器（不打印）；
        /// * 4：打印机滚筒纸将近尽（由传感器确定），直到将近尽指示器为纸尽状态
        /// </summary>
        public int PaperEndSensor { get; private set; }

        public PrinterRollPaperSensorStatusModel(byte status)
        {
            // Bits are counted from the least significant, so bit 2 is 0x04 and bit 6 is 0x40.
            BitArray bits = new BitArray(new byte[] { status });

            // 01:0x00 00:0x30 纸支柱光学传感器状态。0：打印机有足够的纸,未超出
            if ((false == bits.Get(2) && false == bits.Get(3)))
            {
                PaperNearEndSensor = 0;
            }
            else if (bits.Get(2) && bits.Get(3))
            {
                // For example, 0x0C sets bits 2 and 3, giving PaperNearEndSensor 4 and
                // PaperEndSensor 0.
                PaperNearEndSensor = 4;
            }
            else
            {
                // Either single bit gives -1, so which of the two bits was set is not kept.
                PaperNearEndSensor = -1;
            }

            // 01:0X00 00:0X30 //卷纸光学传感器状态 0：打印机有足够的纸。-1：-打印机滚筒纸紧（打印),-1 :打印机滚筒纸部分小于传感器（不打印）；4：打印机滚筒纸将近尽（由传感器确定），直到将近尽指示器为纸尽状态
            if ((false == bits.Get(5) && false == bits.Get(6)))
            {
                PaperEndSensor = 0;
            }
            else if (bits.Get(5) && bits.Get(6))
            {
                PaperEndSensor = 4;
            }
            else
            {
                // For example, 0x20 sets only bit 5, giving -1 here, while 0x6C gives 4 for both
                // codes.
                PaperEndSensor = -1;
            }
        }
    }
}
