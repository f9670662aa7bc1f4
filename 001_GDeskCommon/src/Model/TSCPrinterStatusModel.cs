using System.Collections;

namespace G.DeskCommon.Model
{
    /// <summary>
    /// Bits are checked from 0 upward and the first set bit decides the result. Bit 0 therefore
    /// wins even when other bits are set, and a zero byte gives UnknownError.
    /// </summary>
    public class TSCPrinterStatusModel
    {
        public static int GetStatus(byte status)
        {
            BitArray b = new BitArray(new byte[] { status });
            if (b.Get(0) == true)
            {
                return PrinterStatusCode.Success;
            }

            if (b.Get(1) == true || b.Get(2) == true)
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

            return PrinterStatusCode.UnknownError;
        }
    }
}
