/*
 * Instruction set whose Wi-Fi and USB status checks return Success without contacting the printer,
 * and whose Wi-Fi discovery reports empty product and manufacturer strings. USB enumeration and
 * all Bluetooth, COM and Windows methods come from InstructionSetBase.
 */
using System;
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;
namespace G.DeskCommon.Printer.InstructionSet
{
    public class Label_TSC : InstructionSetBase
    {
        public Label_TSC(string instructionSetName) : base(instructionSetName)
        {

        }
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
            return CheckForWifi(ns);
        }

        public override bool FindDevicesForUSB(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound)
        {
            return base.FindDevicesForUSB(ref printerDevice, ref numberOfDevicesFound);
        }
        /// <summary>
        /// No query is sent, so paper, cover or offline faults never show up here, and
        /// CheckAfterForUSB returns the same constant.
        /// </summary>
        public override int CheckForUSB(IntPtr handle)
        {
            return PrinterStatusCode.Success;
        }
        public override int CheckAfterForUSB(IntPtr handle)
        {
            return this.CheckForUSB(handle);
        }



        #region Com
        #endregion
    }
}
