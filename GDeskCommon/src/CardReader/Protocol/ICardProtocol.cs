/*
 * Contract for a named card protocol that lists PC/SC readers and reads UIDs.
 */
using System.Collections.Generic;

namespace G.DeskCommon.CardReader.Protocol
{
    public interface ICardProtocol
    {
        string ProtocolName { get; }

        bool FindDevicesForPCSC(ref List<string> devices);

        int ReadForPCSC(string cardReaderPath, out string uid);
    }
}
