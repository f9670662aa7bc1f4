using G.DeskCommon.Model;
using System;
using System.Management;
using System.Runtime.InteropServices;

namespace G.DeskCommon
{
    /// <summary>
    /// Sends raw bytes to a spooler queue as one RAW document.
    /// </summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// Field order must match the Win32 DOC_INFO_1 layout: document name, output file, data
        /// type. CharSet.Auto matches the Auto entry points below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr defaults);

        [DllImport("winspool.drv", SetLastError = true)]
        internal static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO docInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr bytes, int count, out int written);

        /// <summary>
        /// Answers Success when every byte reached the queue, otherwise ReadOrWriteFailed.
        /// </summary>
        public static int SendBytesToPrinter(string printerName, IntPtr bytes, int count)
        {
            int written = 0;
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                return PrinterStatusCode.ConnectFailed;
            }
            // Level 1 takes DOC_INFO_1. pOutputFile stays null so output goes to the printer's
            // port, and the RAW data type has the spooler pass the bytes through unchanged.
            if (StartDocPrinter(hPrinter, 1, new DOCINFO { pDocName = "RAW Document", pDataType = "RAW" }))
            {
                if (StartPagePrinter(hPrinter))
                {
                    // The result of WritePrinter is not checked. written stays 0 if no document or
                    // page started, so with count 0 the answer is Success even then.
                    WritePrinter(hPrinter, bytes, count, out written);
                    EndPagePrinter(hPrinter);
                }
                EndDocPrinter(hPrinter);
            }
            // After a successful open, the printer handle is closed on every path.
            ClosePrinter(hPrinter);
            return written == count ? PrinterStatusCode.Success : PrinterStatusCode.ReadOrWriteFailed;
        }

        /// <summary>
        /// The queue's WMI WorkOffline flag ("Use Printer Offline").
        /// </summary>
        public static bool GetPrinterPropertyWorkOffline(string printerName)
        {
            // Backslashes and single quotes are escaped for the WQL string literal, so a name such
            // as \\server\queue still matches.
            string query = "SELECT WorkOffline FROM Win32_Printer WHERE Name='" + printerName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject printer in searcher.Get())
                {
                    return (bool)printer["WorkOffline"];
                }
            }
            // A name that matches no queue reads as online.
            return false;
        }
    }
}
