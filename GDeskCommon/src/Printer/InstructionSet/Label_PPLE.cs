using System;
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
namespace G.DeskCommon.Printer.InstructionSet
{
    public class Label_PPLE : InstructionSetBase
    {
        public Label_PPLE(string instructionSetName) : base(instructionSetName)
        {

        }
        /// <summary>
        /// Network lookup reports no name or maker for this instruction set; both refs are set to
        /// empty strings.
        /// </summary>
        public override void FindDevicesForWifi(NetworkStream ns, ref string productName, ref string manufacturer)
        {
            productName = "";
            manufacturer = "";
        }
        /// <summary>
        /// Network status is not queried; the printer is always reported as ready.
        /// </summary>
        public override int CheckForWifi(NetworkStream ns)
        {
            return PrinterStatusCode.Success;
        }
        public override int CheckAfterPrintForWifi(NetworkStream ns)
        {
            return this.CheckForWifi(ns);
        }

        public override bool FindDevicesForUSB(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound)
        {
            return base.FindDevicesForUSB(ref printerDevice, ref numberOfDevicesFound);
        }
        public override int CheckForUSB(IntPtr handle)
        {
            // The status byte is a constant zero rather than a reply from the printer, so this
            // always maps to Success, the normal state, as the TSC sets report without a query.
            return TSCPrinterStatusModel.GetStatus(0x00);
        }
        public override int CheckAfterForUSB(IntPtr handle)
        {
            return this.CheckForUSB(handle);
        }
    

        #region Com
        #endregion
    }
}
