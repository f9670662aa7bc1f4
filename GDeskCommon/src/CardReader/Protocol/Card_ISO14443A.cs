using G.DeskCommon.Model;
using System.Collections.Generic;

namespace G.DeskCommon.CardReader.Protocol
{
    /// <summary>
    /// Holds WinSCard context and card handles in public fields and overwrites them on each call.
    /// </summary>
    public class Card_ISO14443A : ICardProtocol
    {
        public int retCode = 0;
        public int hContext = 0;
        public int hCard = 0;
        public int Protocol = 0;
        public int Aprotocol = 0;
        public int dwProtocol = 0;
        public int cbPciLength = 0;

        public string ProtocolName
        {
            get
            {
                return CardProtocolType.ISO14443A;
            }
        }

        /// <summary>
        /// 读取PCSC设备
        /// </summary>
        /// <param name="devices">设备列表</param>
        public bool FindDevicesForPCSC(ref List<string> devices)
        {
            // Every failure path in this method returns true, leaving devices unchanged, so
            // callers must inspect the list itself. The context is released on every path after
            // Init.
            if (!Init())
            {
                return true;
            }
            int bufferLength = 0;
            // The first call passes a null buffer so that only the required length is returned.
            retCode = WinscardApi.SCardListReaders(hContext, null, null, ref bufferLength);
            if ((retCode != WinscardApi.SCARD_S_SUCCESS) || (bufferLength == 0))
            {
                WinscardApi.SCardReleaseContext(hContext);
                return true;
            }

            byte[] result = new byte[bufferLength];
            retCode = WinscardApi.SCardListReaders(hContext, null, result, ref bufferLength);
            if (retCode != WinscardApi.SCARD_S_SUCCESS)
            {
                WinscardApi.SCardReleaseContext(hContext);
                return true;
            }
            string toAdd = "";
            int index = 0;
            devices.Clear();
            // The reader list is a multi-string: names end with a zero byte and an extra zero ends
            // the list. Each byte is widened to a char, so only single-byte names come through
            // intact.
            while (result[index] != 0x0)
            {
                while (result[index] != 0x0)
                {
                    toAdd += ((char)result[index]).ToString();
                    index++;
                }
                devices.Add(toAdd);
                toAdd = "";
                index++;
            }
            WinscardApi.SCardReleaseContext(hContext);
            return true;
        }

        /// <summary>
        /// 读取芯片卡设备
        /// </summary>
        /// <param name="cardReaderPath">设备路径</param>
        /// <param name="uid">卡片编号</param>
        public int ReadForPCSC(string cardReaderPath, out string uid)
        {
            // uid is set first so it is always assigned, even when an early return happens.
            uid = string.Empty;
            if (!Init())
            {
                return CardReaderStatusCode.ConnectFailed;
            }

            // A connect or read failure disconnects too, so the handles are released on every
            // path after Init.
            int result = Connect(cardReaderPath);
            if (result != CardReaderStatusCode.Success)
            {
                Disconnect();
                return result;
            }

            result = ReadUid(ref uid);
            if (result != CardReaderStatusCode.Success)
            {
                Disconnect();
                return result;
            }

            Disconnect();
            return CardReaderStatusCode.Success;
        }

        /// <summary>
        /// 读取芯片 UID (寻找一张Type A 标准的卡)
        /// </summary>
        /// /// <param name="uid">芯片编号</param>
        private int ReadUid(ref string uid)
        {
            // Get Data APDU with class 0xFF, instruction 0xCA and expected length 0, asking the
            // reader for the card UID.
            byte[] SendBuffer = new byte[] { 0xFF, 0xCA, 0x00, 0x00, 0x00 };
            byte[] RecvBuffer = new byte[9];
            int RecvLength = RecvBuffer.Length;

            retCode = SendAPDU(ref SendBuffer, SendBuffer.Length, ref RecvBuffer, ref RecvLength);
            if (retCode != WinscardApi.SCARD_S_SUCCESS)
            {
                Logger.Current.Error("获取芯片编号失败：" + WinscardApi.GetScardErrMsg(retCode));
                return CardReaderStatusCode.ReadOrWriteFailed;
            }

            // The last two received bytes are the SW1 SW2 status word: any word but 90 00 is a
            // failure, and the word itself is skipped. For example, 6 bytes received means a
            // 4-byte UID such as "04A1B2C3".
            if (RecvLength < 2 || RecvBuffer[RecvLength - 2] != 0x90 || RecvBuffer[RecvLength - 1] != 0x00)
            {
                return CardReaderStatusCode.ReadOrWriteFailed;
            }
            for (int i = 0; i <= RecvLength - 3; i++)
            {
                uid += RecvBuffer[i].ToString("X2");
            }
            return CardReaderStatusCode.Success;
        }

        /// <summary>
        /// 初始化读卡器设备
        /// </summary>
        private bool Init()
        {
            //建立一个SCARDCONTEXT的资源管理器句柄,函数将返回一个hContext句柄给调用程序。
            int result = WinscardApi.SCardEstablishContext(0, 0, 0, ref hContext);
            if (result != WinscardApi.SCARD_S_SUCCESS)
            {
                Logger.Current.Error("初始化读卡器设备失败：" + WinscardApi.GetScardErrMsg(result));
                return false;
            }
            return true;
        }


        /// <summary>
        /// 连接芯片卡设备
        /// </summary>
        /// <param name="cardReaderPath">设备路径</param>
        private int Connect(string cardReaderPath)
        {
            //连接读卡器，并取得一个hCard的卡句柄。函数将返回这个hCard给调用程序
            int result = WinscardApi.SCardConnect(hContext, cardReaderPath,
                                                WinscardApi.SCARD_SHARE_SHARED, WinscardApi.SCARD_PROTOCOL_T0 | WinscardApi.SCARD_PROTOCOL_T1,
                                                ref hCard, ref Protocol);
            if (result != WinscardApi.SCARD_S_SUCCESS)
            {
                // This code is compared as uint because the HRESULT-style value is negative when
                // stored as an int.
                if ((uint)result == 0x80100023)
                {
                    return CardReaderStatusCode.CardConnectFailed;
                }
                return CardReaderStatusCode.CardConnectUnknownError; //其他不知道的状态统一不连接卡片错误
            }

            return CardReaderStatusCode.Success;
        }

        /// <summary>
        /// 断开芯片卡设备
        /// </summary>        
        private void Disconnect()
        {
            //断开读卡器
            if (hCard != 0)
            {
                // The card is disconnected while its context is still valid.
                retCode = WinscardApi.SCardDisconnect(hCard, WinscardApi.SCARD_UNPOWER_CARD);
            }
            //关闭所有资源管理器句柄
            if (hContext != 0)
            {
                retCode = WinscardApi.SCardReleaseContext(hContext);
            }
        }

        /// <summary>
        /// 发送APDU指令
        /// </summary>
        ///
        /// <param name="bSendBuffer">指令controller</param>
        /// /// <param name="sendLength">指令controller的长度</param>
        /// /// <param name="bRecvBuffer">返回报文</param>
        /// /// <param name="bRecvLength">返回报文长度</param>
        /// 
        private int SendAPDU(ref byte[] bSendBuffer, int sendLength, ref byte[] bRecvBuffer, ref int bRecvLength)
        {
            WinscardApi.SCARD_IO_REQUEST IORequest;

            IORequest.dwProtocol = Protocol;
            // 8 is the size of this structure: two 4-byte ints.
            IORequest.cbPciLength = 8;

            // Passing element 0 by ref hands the array start to native code, so both buffers must
            // have at least one element. bRecvLength goes in as the capacity and comes back as the
            // received count.
            retCode = WinscardApi.SCardTransmit(hCard, ref IORequest, ref bSendBuffer[0], sendLength,
                                                             ref IORequest, ref bRecvBuffer[0], ref bRecvLength);

            return retCode;
        }
    }
}
