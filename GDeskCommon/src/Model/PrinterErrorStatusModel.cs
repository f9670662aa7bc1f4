/*
 * Decodes one printer status byte into four read-only error flags taken from bits 2, 3, 5 and 6.
 * Create one instance for each received byte.
 */
using System.Collections;

/*
 *  Status（ 1）       ASCII HT（0x09）、LF（0x0A）、CR（0x0D）、DLE（0x10）、
 *                                           GS(0x1D) 、及以上组合
 *                            0x09:7bit设置0，2bit设置：0 （不可恢复错误状态），
 *                                                       1（可以恢复错误状态）
 *                                                   3bit设置：0（打印机无自动切刀错误），
 *                                                       1（打印机发生无法恢复的错误）。
 *                                                   5bit设置：0（打印机无无法恢复错误），
 *                                                       1（打印机发生无法恢复的错误）。
 *                                                   6bit设置：0（打印机无可自动恢复错误），
 *                                                       1（打印机发生可自动恢复错误）
 *  Value（ 1）       0(0x30)~31(0x45)
 *
 */

namespace G.DeskCommon.Model
{
    public class PrinterErrorStatusModel
    {
        /// <summary>
        /// 打印机状态（高压异常）
        /// </summary>
        public bool RecoverableError { get; private set; }
        /// <summary>
        /// 自动切刀发生异常
        /// </summary>
        public bool AutocutterError { get; private set; }
        /// <summary>
        /// 不可恢复异常
        /// </summary>
        public bool UnrecoverableError { get; private set; }
        /// <summary>
        /// 打印机状态（头盖打开）
        /// </summary>
        public bool AutoRecoverableError { get; private set; }

        /// <summary>
        /// Bits 0, 1, 4 and 7 are ignored, so any byte value is accepted and no check is made
        /// against the 0x30 to 0x45 range.
        /// </summary>
        public PrinterErrorStatusModel(byte status)
        {
            // BitArray numbers a byte's bits from the least significant, so Get(2) tests 0x04,
            // Get(3) tests 0x08, Get(5) tests 0x20 and Get(6) tests 0x40.
            BitArray bits = new BitArray(new byte[] { status });
            // For example, 0x24 sets bits 2 and 5, so RecoverableError and UnrecoverableError are
            // true and the other two flags are false.
            RecoverableError = bits.Get(2);
            AutocutterError = bits.Get(3);
            UnrecoverableError = bits.Get(5);
            AutoRecoverableError = bits.Get(6);
        }

    }
}
