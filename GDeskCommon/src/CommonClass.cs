using G.DeskCommon.Api;
using G.DeskCommon.Model;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace G.DeskCommon
{
    public static class CommonClass
    {
        /// <summary>
        /// Milliseconds allowed for a device connect, read or write, and the budget of the
        /// post-print polling loops.
        /// </summary>
        public static int PrintTimeOut = 5000;

        /// <summary>
        /// Headers that count as restricted but which WebClient sets through the request's own
        /// properties.
        /// </summary>
        private static readonly string[] _webClientHeaders = { "Accept", "Content-Type", "Referer", "User-Agent" };

        /// <summary>
        /// The first fault found wins: offline, cover open, paper end, error; otherwise Success.
        /// </summary>
        public static int GetPrinterStatusCode(PrinterStatusModel status, PrinterOfflineStateModel offlineState)
        {
            if (status.IsOffline) return PrinterStatusCode.Offline;
            if (offlineState.CoverIsOpen) return PrinterStatusCode.CoverIsOpen;
            if (offlineState.PaperEndStop) return PrinterStatusCode.NoPaper;
            if (offlineState.HasError) return PrinterStatusCode.UnknownError;
            return PrinterStatusCode.Success;
        }

        /// <summary>
        /// The WMI Win32_PnPEntity with this device id, or null when there is none or WMI fails.
        /// </summary>
        public static Win32_PnPEntityModel GetDevicePnPEntity(string deviceId)
        {
            try
            {
                string query = "SELECT * FROM Win32_PnPEntity WHERE DeviceID='" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        return new Win32_PnPEntityModel(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Sends msg as WM_COPYDATA to the top-level window titled formText, if one exists.
        /// </summary>
        public static void SendMessage2Form(string msg, string formText)
        {
            IntPtr hWnd = Win32.Win32API.FindWindow(null, formText);
            if (hWnd == IntPtr.Zero)
            {
                return;
            }
            COPYDATASTRUCT cds = new COPYDATASTRUCT { dwData = IntPtr.Zero, cbData = Encoding.Default.GetByteCount(msg) + 1, lpData = msg };
            Win32.Win32API.SendMessage(hWnd, (int)Win32.WM.WM_COPYDATA, IntPtr.Zero, ref cds);
        }

        public static void CloseExe(string name)
        {
            foreach (Process process in Process.GetProcessesByName(name))
            {
                process.Kill();
            }
        }

        public static bool IfExist(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }

        public static string GetMD5HashFromFile(string fileName)
        {
            using (FileStream file = File.OpenRead(fileName))
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(file).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Copies the headers WebClient can send; other restricted ones (Host, Connection,
        /// Content-Length, Range...) would make the request throw.
        /// </summary>
        public static WebHeaderCollection SafeCopyWebHeader(NameValueCollection headers)
        {
            WebHeaderCollection result = new WebHeaderCollection();
            foreach (string key in headers.AllKeys)
            {
                if (!WebHeaderCollection.IsRestricted(key) || _webClientHeaders.Contains(key, StringComparer.OrdinalIgnoreCase))
                {
                    result.Add(key, headers[key]);
                }
            }
            return result;
        }
    }
}
