using G.DeskCommon.Model;
using System;
using System.Runtime.InteropServices;

namespace G.DeskCommon.Api
{
    /// <summary>
    /// Reads a spooler queue's status word (PRINTER_INFO_6) and maps it to a PrinterStatusCode.
    /// </summary>
    public static class WindowsPrinterHelper
    {
        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetPrinter(IntPtr hPrinter, int level, out int status, int cbBuf, out int pcbNeeded);

        public static int GetPrinterStatusCode(string printerName)
        {
            if (!RawPrinterHelper.OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                return PrinterStatusCode.ConnectFailed;
            }
            try
            {
                if (!GetPrinter(hPrinter, 6, out int status, 4, out int needed))
                {
                    return PrinterStatusCode.ReadOrWriteFailed;
                }
                // PRINTER_STATUS_ bits: OFFLINE, DOOR_OPEN, PAPER_OUT, PAPER_JAM, PAUSED, NOT_AVAILABLE,
                // ERROR, then BUSY | PRINTING | PROCESSING.
                if ((status & 0x80) != 0) return PrinterStatusCode.Offline;
                if ((status & 0x400000) != 0) return PrinterStatusCode.CoverIsOpen;
                if ((status & 0x10) != 0) return PrinterStatusCode.NoPaper;
                if ((status & 0x8) != 0) return PrinterStatusCode.PaperJam;
                if ((status & 0x1) != 0) return PrinterStatusCode.Pause;
                if ((status & 0x1000) != 0) return PrinterStatusCode.NotAvailable;
                if ((status & 0x2) != 0) return PrinterStatusCode.UnknownError;
                if ((status & (0x200 | 0x400 | 0x4000)) != 0) return PrinterStatusCode.Working;
                return PrinterStatusCode.Success;
            }
            finally
            {
                RawPrinterHelper.ClosePrinter(hPrinter);
            }
        }
    }
}
