/*
 * Instruction set whose USB check sends a fixed query and treats any reply as Success. Its Wi-Fi
 * discovery and checks are stubs returning empty strings and Success. USB enumeration and the
 * Bluetooth, COM and Windows methods are inherited from InstructionSetBase.
 */
using System;
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
using System.IO.Ports;
namespace G.DeskCommon.Printer.InstructionSet
{
    public class Label_ZPL : InstructionSetBase
    {
        public Label_ZPL(string instructionSetName) : base(instructionSetName)
        {

        }
        public override bool FindDevicesForUSB(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound)
        {
            return base.FindDevicesForUSB(ref printerDevice, ref numberOfDevicesFound);
        }
        /// <summary>
        /// The fixed query bytes are shared by all instances and written whole on every CheckForUSB
        /// call.
        /// </summary>
        private static readonly byte[] cmdPrinterStatus = { 0x7E, 0x48, 0x51, 0x45, 0x53, 0x0D, 0x0A };
        /// <summary>
        /// Writes the query, then polls for a reply up to three times with a 10 ms pause between
        /// reads. A reply maps to Success, and silence maps to UnknownError; the reply bytes are
        /// not parsed.
        /// </summary>
        public override int CheckForUSB(IntPtr handle)
        {
            uint lpNumberOfBytesWritten = 0;
            Kernel32Api.WriteFile(handle, cmdPrinterStatus, (uint)cmdPrinterStatus.Length, ref lpNumberOfBytesWritten, IntPtr.Zero);
            int nBufferSize = 32, nTimeoutCheck = 3;
            // A single read takes at most 32 bytes.
            byte[] buffer = new byte[nBufferSize];
            uint nReadBytes = 0;
            // Each empty read costs a 10 ms sleep, the last one included, so silence waits about
            // 30 ms plus whatever time ReadFile itself blocks before UnknownError.
            while (nTimeoutCheck > 0)
            {
                Kernel32Api.ReadFile(handle, buffer, (uint)buffer.Length, ref nReadBytes, IntPtr.Zero);
                if (nReadBytes > 0)
                    break;
                --nTimeoutCheck;
                System.Threading.Thread.Sleep(10);
            }
            if (nReadBytes > 0)
            {
                return PrinterStatusCode.Success;
            }
            return PrinterStatusCode.UnknownError;
        }
        /// <summary>
        /// After printing, the same query runs at once, with no extra wait beyond its three reads.
        /// </summary>
        public override int CheckAfterForUSB(IntPtr handle)
        {
            return this.CheckForUSB(handle);
        }

        #region Wifi
        /// <summary>
        /// None of the Wi-Fi methods touch the stream.
        /// </summary>
        public override void FindDevicesForWifi(NetworkStream ns, ref string productName, ref string manufacturer)
        {
            productName = "";
            manufacturer = "";
        }
        public override int CheckForWifi(NetworkStream ns)
        {
            return PrinterStatusCode.Success;
        }
        public override int CheckAfterPrintForWifi(NetworkStream ns)
        {
            return this.CheckForWifi(ns);
        }
        #endregion

        #region Com
        #endregion
    }
}
