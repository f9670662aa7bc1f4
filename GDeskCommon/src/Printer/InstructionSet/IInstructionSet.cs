/*
 * Contract for a named printer instruction set, grouped by transport: USB through a native handle,
 * Wi-Fi and Bluetooth through a NetworkStream, serial through a SerialPort, and Windows printers
 * by name. Each transport has a discovery method that fills ref outputs, plus a check and an after
 * check that return int status codes.
 */
using G.DeskCommon.Model;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net.Sockets;

namespace G.DeskCommon.Printer.InstructionSet
{
    public interface IInstructionSet
    {
        string InstructionSetName { get; }

        bool FindDevicesForUSB(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound);

        void FindDevicesInfoForUSB(IntPtr handle, ref string productName, ref string manufacturer);

        int CheckForUSB(IntPtr handle);

        int CheckAfterForUSB(IntPtr handle);

        void FindDevicesForWifi(NetworkStream ns, ref string productName, ref string manufacturer);

        int CheckForWifi(NetworkStream ns);

        int CheckAfterPrintForWifi(NetworkStream ns);

        void FindDevicesForBT(NetworkStream ns, ref string productName, ref string manufacturer);

        int CheckForBT(NetworkStream ns);

        int CheckAfterForBT(NetworkStream ns);

        /// <summary>
        /// The four lists are passed by reference, so an implementation can append entries or
        /// replace the lists outright.
        /// </summary>
        void FindDevicesForCom(SerialPort port, ref List<string> commPortNameList, ref List<int> commPortBaudRateList, ref List<string> manufacturerList, ref List<string> productNameList);

        int CheckForCom(SerialPort port);

        int CheckAfterForCom(SerialPort port);

        void FindDevicesForWindows(ref List<string> winPrinterList, ref List<string> productNameList, ref List<string> manufacturerList);

        int CheckForWindows(string printerName);

        int CheckAfterForWindows(string printerName);
    }
}
