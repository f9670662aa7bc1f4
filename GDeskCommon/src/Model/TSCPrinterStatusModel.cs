using System.Collections;

namespace G.DeskCommon.Model
{
    /// <summary>
    /// Bits are checked from 0 upward and the first set bit decides the result. Bit 0 (head
    /// open) therefore wins even when other bits are set; a zero byte is the normal state and
    /// gives Success.
    /// </summary>
    public class TSCPrinterStatusModel
    {
        public static int GetStatus(byte status)
        {
            BitArray b = new BitArray(new byte[] { status });
            if (b.Get(0) == true)
            {
                return PrinterStatusCode.CoverIsOpen;
            }

            if (b.Get(1) == true)
            {
                return PrinterStatusCode.PaperJam;
            }

            if (b.Get(2) == true)
            {
                return PrinterStatusCode.NoPaper;
            }

            if (b.Get(3) == true)
            {
                return PrinterStatusCode.NoCarbonTape;
            }

            if (b.Get(4) == true)
            {
                return PrinterStatusCode.Pause;
            }

            if (b.Get(5) == true)
            {
                return PrinterStatusCode.Working;
            }

            if (b.Get(6) == true)
            {
                return PrinterStatusCode.CoverIsOpen;
            }

            return status == 0x00 ? PrinterStatusCode.Success : PrinterStatusCode.UnknownError;
        }
    }
}
