/*
 * Holds card reader result codes as static readonly ints: zero for success, and failures numbered
 * in the 600 range.
 */
namespace G.DeskCommon.Model
{
    public class CardReaderStatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static readonly int Success = 0;

        /// <summary>
        /// Failure codes run from 600 to 604 with no gaps.
        /// </summary>
        public static readonly int UnknownError = 600;
        public static readonly int CardConnectFailed = 601;
        public static readonly int CardConnectUnknownError = 602;
        public static readonly int ConnectFailed = 603;
        public static readonly int ReadOrWriteFailed = 604;
    }
}
