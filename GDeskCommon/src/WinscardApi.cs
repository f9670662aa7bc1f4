using System.Runtime.InteropServices;

namespace G.DeskCommon
{
    /// <summary>
    /// PC/SC smart card calls and the codes the card protocols check.
    /// </summary>
    public static class WinscardApi
    {
        public const int SCARD_S_SUCCESS = 0;
        public const int SCARD_SHARE_SHARED = 2;
        public const int SCARD_PROTOCOL_T0 = 1;
        public const int SCARD_PROTOCOL_T1 = 2;
        /// <summary>
        /// As the SCardDisconnect disposition it powers the card down.
        /// </summary>
        public const int SCARD_UNPOWER_CARD = 2;

        [StructLayout(LayoutKind.Sequential)]
        public struct SCARD_IO_REQUEST
        {
            public int dwProtocol;
            public int cbPciLength;
        }

        [DllImport("winscard.dll")]
        public static extern int SCardEstablishContext(int dwScope, int pvReserved1, int pvReserved2, ref int phContext);

        [DllImport("winscard.dll")]
        public static extern int SCardReleaseContext(int hContext);

        /// <summary>
        /// With a null readers buffer it only reports the needed length in readersLength; the list
        /// is null-terminated ANSI names ending in an extra null.
        /// </summary>
        [DllImport("winscard.dll", EntryPoint = "SCardListReadersA", CharSet = CharSet.Ansi)]
        public static extern int SCardListReaders(int hContext, byte[] groups, byte[] readers, ref int readersLength);

        [DllImport("winscard.dll", EntryPoint = "SCardConnectA", CharSet = CharSet.Ansi)]
        public static extern int SCardConnect(int hContext, string readerName, int shareMode, int preferredProtocols, ref int hCard, ref int activeProtocol);

        [DllImport("winscard.dll")]
        public static extern int SCardDisconnect(int hCard, int disposition);

        /// <summary>
        /// Each ref byte passes the first element of an array, so the arrays must hold sendLength
        /// and recvLength bytes; recvLength comes back as the count received.
        /// </summary>
        [DllImport("winscard.dll")]
        public static extern int SCardTransmit(int hCard, ref SCARD_IO_REQUEST sendPci, ref byte sendBuffer, int sendLength, ref SCARD_IO_REQUEST recvPci, ref byte recvBuffer, ref int recvLength);

        public static string GetScardErrMsg(int code)
        {
            switch ((uint)code)
            {
                case 0x80100003: return "invalid handle";
                case 0x80100008: return "buffer too small";
                case 0x80100009: return "unknown reader";
                case 0x8010000A: return "timeout";
                case 0x8010000B: return "sharing violation";
                case 0x8010000C: return "no smart card";
                case 0x80100017: return "reader unavailable";
                case 0x8010001D: return "smart card service not running";
                case 0x8010002E: return "no readers available";
                case 0x80100066: return "card unresponsive";
                case 0x80100069: return "card removed";
                // Unlisted codes are shown as unsigned hex, for example -2146435071 gives "error
                // 0x80100001".
                default: return "error 0x" + code.ToString("X8");
            }
        }
    }
}
