/*
 * Maps a protocol name to an ICardProtocol object, with CardProtocolType holding the known names.
 * At present every name yields Card_ISO14443A, including the ISO7816 and ISO14443B names, unknown
 * text and null.
 */
using G.DeskCommon.Model;

namespace G.DeskCommon.CardReader.Protocol
{
    public static class CardProtocolType
    {
        /// <summary>
        ///  非接触式协议
        /// </summary>
        public static readonly string ISO14443A = "iso14443a";
        /// <summary>
        /// 接触式协议
        /// </summary>
        public static readonly string ISO7816 = "iso7816";
        /// <summary>
        /// 非接触式协议
        /// </summary>
        public static readonly string ISO14443B = "iso14443b";
    }

    public class CardProtocolFactory
    {
        /// <summary>
        /// 创建卡片阅读器控制对象
        /// </summary>
        /// <param name="protocolName">协议类型</param>
        public static ICardProtocol Create(string protocolName)
        {
            // The match is exact and case-sensitive, so "ISO14443A" falls to default, which gives
            // the same object.
            switch (protocolName)
            {
                case "iso14443a":
                    return new Card_ISO14443A();
                // Null also reaches this branch, because a switch on a null string takes default.
                default:
                    return new Card_ISO14443A();

            }
        }
    }
}
