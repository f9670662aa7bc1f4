/*
 * Static entry points that pick a card protocol object by name through CardProtocolFactory and
 * forward to its PC/SC methods. Each call builds a new protocol object, so no reader or card
 * handle is kept between calls.
 */
using G.DeskCommon.CardReader.Protocol;
using System.Collections.Generic;

namespace G.DeskCommon.CardReader
{
    public class PCSCCardReaderOperation
    {
        #region 卡片计费器SDK
        /// <summary>
        /// 查找PCSC设备
        /// </summary>
        /// <param name="devices">设备列表</param>
        /// <param name="protocolName">协议类型</param>
        /// <returns>false:查找设备失败, true:查找设备成功</returns>
        public static bool FindDevices(ref List<string> devices, string protocolName)
        {
            // The return value comes from the protocol. Card_ISO14443A returns true even when
            // listing fails, so callers should check the list's contents.
            return CardProtocolFactory.Create(protocolName).FindDevicesForPCSC(ref devices);
        }

        /// <summary>
        /// 读取卡片信息
        /// </summary>
        /// <param name="cardReaderPath">设备路径</param>
        /// <param name="protocolName">协议类型</param>
        /// <param name="uid">芯片编号</param>
        /// <returns>读取卡片信息是否成功</returns>
        public static int Read(string cardReaderPath, string protocolName, out string uid)
        {
            // The return value is a CardReaderStatusCode value. With Card_ISO14443A, uid stays
            // empty unless the read succeeds.
            return CardProtocolFactory.Create(protocolName).ReadForPCSC(cardReaderPath, out uid);
        }
        #endregion
    }
}
