/*
 * Holds the identifier string for a reader reached through PC/SC.
 */
namespace G.DeskCommon.CardReader.Protocol
{
    public static class CardReaderType
    {
        /// <summary>
        /// PCSC识别
        /// </summary>
        public static readonly string PCSC = "pc/sc";
    }
}
