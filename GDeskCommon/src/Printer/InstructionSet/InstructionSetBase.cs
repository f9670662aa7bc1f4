/*
 * Supplies the default printer discovery and status checks that instruction set subclasses inherit
 * or override, one group per connection kind: USB, Wi-Fi and Bluetooth over a NetworkStream,
 * serial COM ports, and Windows-installed printers. Find methods fill caller-supplied ref
 * arguments, and Check methods return a PrinterStatusCode value. CheckAfter methods either poll or
 * send a follow-up command, then call the matching Check. The stream and port methods write raw
 * command bytes and block on single-byte replies, so the caller owns opening the handle, stream or
 * port, setting its timeouts and closing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using G.DeskCommon.Api;
using G.DeskCommon.Model;

using System.Threading;
using System.IO.Ports;
using System.Drawing.Printing;
using System.Management;
using System.Runtime.InteropServices;

namespace G.DeskCommon.Printer.InstructionSet
{
    public abstract class InstructionSetBase : IInstructionSet
    {
        public string InstructionSetName { get; }

        public InstructionSetBase(string instructionSetName)
        {
            this.InstructionSetName = instructionSetName;
        }

        /// <summary>
        /// Walks every present device with the USB printer interface GUID and fills
        /// printerDevice[0..n-1] in enumeration order. The caller must size the array for every
        /// device, because slot i is written directly. The method returns true when at least one
        /// device was found, and only then sets numberOfDevicesFound. With no devices, or on any
        /// exception, it returns false and leaves the count untouched.
        /// </summary>
        public virtual bool FindDevicesForUSB(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound)
        {
            int nLength = 0;
            IntPtr detailDataBuffer = IntPtr.Zero;
            bool bRet;
            IntPtr hDevInfo = IntPtr.Zero;
            bool bLastDevice = false;
            int i;
            SP_DEVINFO_DATA DevInfo = new SP_DEVINFO_DATA();
            var classGuid = HidApi.GUID_DEVINTERFACE_USBPRINT;
            try
            {
                // DIGCF_PRESENT limits the list to attached devices; the handle is released in the
                // finally block.
                hDevInfo = SetupapiApi.SetupDiGetClassDevs(ref classGuid, IntPtr.Zero, IntPtr.Zero, SetupapiApi.DIGCF_DEVICEINTERFACE | SetupapiApi.DIGCF_PRESENT);

                bRet = false;
                i = 0;

                DevInfo.cbSize = Marshal.SizeOf(DevInfo);
                do
                {
                    bRet = SetupapiApi.SetupDiEnumDeviceInterfaces(hDevInfo, IntPtr.Zero, ref classGuid, i, ref DevInfo);

                    if (!bRet)
                    {
                        // The failing call only ends the enumeration; any device found before it
                        // makes the result true.
                        bLastDevice = true;
                        bRet = i > 0;
                    }
                    else
                    {
                        SP_DEVINFO_DATA detailedDevInfo = new SP_DEVINFO_DATA();
                        detailedDevInfo.cbSize = Marshal.SizeOf(detailedDevInfo);
                        // This first call passes no buffer, only to learn the required size in
                        // nLength, which the call at the allocation below uses. The code also
                        // reads detailedDevInfo.DevInst from this call for the device ID lookups
                        // that follow.
                        SetupapiApi.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref DevInfo, IntPtr.Zero, 0, ref nLength, ref detailedDevInfo);                        //initialize

                        // Each of the current, parent and child device IDs gets its own 1024-byte
                        // buffer, freed right after it is copied to a managed string.
                        int nBufferSize = 1024;

                        //get current
                        IntPtr current_devPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(nBufferSize);
                        SetupapiApi.CM_Get_Device_ID(detailedDevInfo.DevInst, current_devPtr, nBufferSize, 0);
                        string CurrentDevicePath = System.Runtime.InteropServices.Marshal.PtrToStringAuto(current_devPtr);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(current_devPtr);

                        //get parent                                   
                        SetupapiApi.CM_Get_Parent(out uint result, detailedDevInfo.DevInst, 0);
                        IntPtr parent_devPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(nBufferSize);
                        SetupapiApi.CM_Get_Device_ID(result, parent_devPtr, nBufferSize, 0);
                        string ParentDevicePath = System.Runtime.InteropServices.Marshal.PtrToStringAuto(parent_devPtr);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(parent_devPtr);

                        //get Child
                        SetupapiApi.CM_Get_Child(out uint child_result, detailedDevInfo.DevInst, 0);
                        IntPtr child_devPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal(nBufferSize);
                        SetupapiApi.CM_Get_Device_ID(child_result, child_devPtr, nBufferSize, 0);
                        string ChildDevicePath = System.Runtime.InteropServices.Marshal.PtrToStringAuto(child_devPtr);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(child_devPtr);



                        // detailDataBuffer is reused across iterations. The previous buffer is
                        // freed before this device's size is allocated, and the last one is freed
                        // in the finally block.
                        if (detailDataBuffer != IntPtr.Zero)
                            Marshal.FreeHGlobal(detailDataBuffer);
                        detailDataBuffer = Marshal.AllocHGlobal(nLength);
                        // cbSize must match the detail structure, not nLength: 8 in a 64-bit
                        // process, and 4 plus the character size (for example 6 under Unicode) in
                        // a 32-bit one.
                        Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);
                        SetupapiApi.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref DevInfo, detailDataBuffer, nLength, ref nLength, ref detailedDevInfo);
                        // The path text starts right after the 4-byte cbSize field, hence the
                        // offset of 4.
                        var deviceDetail = Marshal.PtrToStringAuto(new IntPtr(detailDataBuffer.ToInt64() + 4));
                        // The interface path, not the device ID, becomes DevicePath, where VID and
                        // PID are parsed. Arguments go in the order parent, current, child.
                        printerDevice[i] = new PrinterDeviceModel(deviceDetail, CommonClass.GetDevicePnPEntity(ParentDevicePath), CommonClass.GetDevicePnPEntity(CurrentDevicePath), CommonClass.GetDevicePnPEntity(ChildDevicePath));
                        bRet = true;
                    }
                    ++i;
                } while (!bLastDevice);
            }
            catch (Exception ex)
            {
                // The exception is swallowed. Slots filled before it stay in the array, and the
                // finally block still frees both handles.
                return false;
            }
            finally
            {
                if (detailDataBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(detailDataBuffer);

                if (hDevInfo != IntPtr.Zero)
                    SetupapiApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
            if (bRet)
            {
                // i has moved one past the failing index, so the count is i - 1. With two devices,
                // indices 0 and 1 succeed, index 2 fails, i ends at 3 and the count is 2.
                numberOfDevicesFound = i - 1;
            }
            return bRet;
        }
        /// <summary>
        /// The base body is empty, so both strings keep the values the caller passed.
        /// </summary>
        public virtual void FindDevicesInfoForUSB(IntPtr handle, ref string productName, ref string manufacturer)
        {

        }
        /// <summary>
        /// Asks the driver for the one-byte port status and decodes it only when exactly one byte
        /// comes back. Only PaperEmpty is consulted: 0x20 gives NoPaper, while 0x18 gives Success.
        /// </summary>
        public virtual int CheckForUSB(IntPtr handle)
        {
            byte[] readBuffer = new byte[1];
            int nRet = 0;
            Kernel32Api.DeviceIoControl(handle.ToInt32(), Kernel32Api.IOCTL_USBPRINT_GET_LPT_STATUS, null, 0, readBuffer, readBuffer.Length, ref nRet, 0);
            if (nRet == 1)
            {
                USBPrinterClassRequestPortStatus status = new USBPrinterClassRequestPortStatus(readBuffer[0]);
                if (status.PaperEmpty) return PrinterStatusCode.NoPaper;
                return PrinterStatusCode.Success;
            }
            else
            {
                Logger.Current.Error("InnerCheck Error:" + Marshal.GetLastWin32Error());
                return PrinterStatusCode.ReadOrWriteFailed;
            }
        }
        /// <summary>
        /// Polls CheckForUSB once a second. t drops by 1000 before each test, so a PrintTimeOut of
        /// 5000 allows four checks, and a value of 1000 or less allows none, returning
        /// ReadOrWriteFailed.
        /// </summary>
        public virtual int CheckAfterForUSB(IntPtr handle)
        {
            int nRet = PrinterStatusCode.ReadOrWriteFailed;
            int t = CommonClass.PrintTimeOut;
            while ((t = t - 1000) > 0)
            {
                if (PrinterStatusCode.ReadOrWriteFailed == this.CheckForUSB(handle))
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    // Any result other than ReadOrWriteFailed ends the wait as Success, NoPaper
                    // included.
                    nRet = PrinterStatusCode.Success;
                    break;
                }
            }
            return nRet;
        }
        public virtual void FindDevicesForWifi(NetworkStream ns, ref string productName, ref string manufacturer)
        {

        }
        /// <summary>
        /// Drains stale input, then sends two status queries and reads one byte after each. A zero
        /// first reply means the command is unsupported and gives UnknownError. A zero second reply
        /// gives Success at once, and otherwise both decoded bytes are combined by
        /// CommonClass.GetPrinterStatusCode.
        /// </summary>
        public virtual int CheckForWifi(NetworkStream ns)
        {
            var cmdPrintClean = new byte[32];
            try
            {
                // The short 20 ms timeouts let the drain read up to 32 leftover bytes without
                // stalling. The timeout exception raised when nothing is pending is ignored.
                ns.WriteTimeout = 20;
                ns.ReadTimeout = 20;
                System.Threading.Thread.Sleep(20);
                ns.Read(cmdPrintClean, 0, 32);
            }
            catch { }
            finally
            {
                // Full timeouts are restored even if the drain threw, so the status reads that
                // follow can wait for the printer.
                ns.WriteTimeout = CommonClass.PrintTimeOut;
                ns.ReadTimeout = CommonClass.PrintTimeOut;
            }
            byte[] cmdPrinterStatus = { 0x10, 0x04, 0x01 };
            byte[] readPrinterStatus;
            // Each write and each read takes the lock separately, so the lock does not span a
            // request and its reply.
            lock (ns)
            {
                ns.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            }

            readPrinterStatus = new byte[1];
            lock (ns)
            {
                ns.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            }
            if (readPrinterStatus[0] == 0x00)
            {
                Logger.Current.Debug("不支持指令");
                return PrinterStatusCode.UnknownError;
            }

            PrinterStatusModel model1 = new PrinterStatusModel(readPrinterStatus[0]);

            cmdPrinterStatus = new byte[] { 0x10, 0x04, 0x02 };
            lock (ns)
            {
                ns.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            }

            readPrinterStatus = new byte[1];
            lock (ns)
            {
                ns.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            }
            // Unlike CheckForBT and CheckForCom, a zero second byte here counts as Success and
            // ignores model1.
            if (readPrinterStatus[0] == 0x00)
            {
                return PrinterStatusCode.Success;
            }

            PrinterOfflineStateModel model2 = new PrinterOfflineStateModel(readPrinterStatus[0]);

            return CommonClass.GetPrinterStatusCode(model1, model2);
        }
        /// <summary>
        /// Drains the stream, sends a follow-up command and reads one reply byte, ignoring read
        /// errors and discarding the byte, then runs the full status check, which drains again.
        /// </summary>
        public virtual int CheckAfterPrintForWifi(NetworkStream ns)
        {
            var cmdPrintClean = new byte[32];
            try
            {
                ns.WriteTimeout = 20;
                ns.ReadTimeout = 20;
                System.Threading.Thread.Sleep(20);
                ns.Read(cmdPrintClean, 0, 32);
            }
            catch { }
            finally
            {
                ns.WriteTimeout = CommonClass.PrintTimeOut;
                ns.ReadTimeout = CommonClass.PrintTimeOut;
            }

            byte[] body = { 0x1D, 0x49, 0x01 };
            ns.Write(body, 0, body.Length);
            byte[] data = new byte[1];
            try
            {
                ns.Read(data, 0, 1);
            }
            catch { }
            return this.CheckForWifi(ns);
        }


        /// <summary>
        /// Sends a status query whose reply is discarded, then asks for the product name and the
        /// manufacturer in turn. Each reply is read byte by byte with no timeout handling of its
        /// own.
        /// </summary>
        public virtual void FindDevicesForBT(NetworkStream ns, ref string productName, ref string manufacturer)
        {
            byte[] bodyPrinterName = { 0x10, 0x04, 0x01 };
            ns.Write(bodyPrinterName, 0, bodyPrinterName.Length);
            byte[] readPrinterStatus = new byte[1];
            ns.Read(readPrinterStatus, 0, readPrinterStatus.Length);


            bodyPrinterName = new byte[] { 0x1D, 0x49, 0x43 };
            ns.Write(bodyPrinterName, 0, bodyPrinterName.Length);

            // Read printer output
            List<byte> productNameBytes = new List<byte>();
            // 0x5F bytes are skipped, and every other byte is kept. The terminating 0x00 is added
            // before the break, so the decoded string ends with a NUL character. A zero-length
            // read at the end of the stream leaves the fresh byte at zero, which also ends the
            // loop.
            while (true)
            {
                byte[] productNameByte = new byte[1];
                ns.Read(productNameByte, 0, 1);
                if(productNameByte[0] != 0x5F)
                {
                    productNameBytes.Add(productNameByte[0]);
                    if (productNameByte[0] == 0x00)
                        break;
                }
            }

            bodyPrinterName = new byte[] { 0x1D, 0x49, 0x42 };
            ns.Write(bodyPrinterName, 0, bodyPrinterName.Length);

            // Read printer output
            List<byte> manufacturerBytes = new List<byte>();
            while (true)
            {
                byte[] manufacturerByte = new byte[1];
                ns.Read(manufacturerByte, 0, 1);
                if (manufacturerByte[0] != 0x5F)
                {
                    manufacturerBytes.Add(manufacturerByte[0]);
                    if (manufacturerByte[0] == 0x00)
                        break;
                }                
            }

            productName = System.Text.Encoding.ASCII.GetString(productNameBytes.ToArray());
            manufacturer = System.Text.Encoding.ASCII.GetString(manufacturerBytes.ToArray());
        }

        /// <summary>
        /// Uses the same two queries as CheckForWifi without draining first, and a zero reply to
        /// either query gives UnknownError.
        /// </summary>
        public virtual int CheckForBT(NetworkStream ns)
        {
            byte[] cmdPrinterStatus = { 0x10, 0x04, 0x01 };
            byte[] readPrinterStatus;
            lock (ns)
            {
                ns.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            }

            readPrinterStatus = new byte[1];
            lock (ns)
            {
                ns.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            }
            if (readPrinterStatus[0] == 0x00)
            {
                Logger.Current.Debug("不支持指令");
                return PrinterStatusCode.UnknownError;
            }

            PrinterStatusModel model1 = new PrinterStatusModel(readPrinterStatus[0]);

            cmdPrinterStatus = new byte[] { 0x10, 0x04, 0x02 };
            lock (ns)
            {
                ns.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            }

            readPrinterStatus = new byte[1];
            lock (ns)
            {
                ns.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            }
            if (readPrinterStatus[0] == 0x00)
            {
                Logger.Current.Debug("不支持指令");
                return PrinterStatusCode.UnknownError;
            }

            PrinterOfflineStateModel model2 = new PrinterOfflineStateModel(readPrinterStatus[0]);

            return CommonClass.GetPrinterStatusCode(model1, model2);
        }

        public virtual int CheckAfterForBT(NetworkStream ns)
        {
            byte[] bodyPaperOut = { 0x1D, 0x49, 0x01 };
            ns.Write(bodyPaperOut, 0, bodyPaperOut.Length);
            byte[] paperOutData = new byte[1];
            ns.Read(paperOutData, 0, 1);
            return this.CheckForBT(ns);
        }


        #region Com
        /// <summary>
        /// Probes one open port and, when the reply is recognized, reads the name and manufacturer
        /// the same way as FindDevicesForBT. Ports that don't answer in time or answer otherwise
        /// add nothing.
        /// </summary>
        public virtual void FindDevicesForCom(SerialPort port, ref List<string> commPortNameList, ref List<int> commPortBaudRateList, ref List<string> manufacturerList, ref List<string> productNameList)
        {
            // Pending input is discarded first, so the bytes read after the query belong to it.
            int nWaitingBytes = port.BytesToRead;
            if (nWaitingBytes > 0)
            {
                byte[] readPrinterName = new byte[nWaitingBytes];
                port.Read(readPrinterName, 0, readPrinterName.Length);
            }

            byte[] cmdPrintHead = { 0x10, 0x04, 0x01 };       //basic command for reading printer status
            port.Write(cmdPrintHead, 0, cmdPrintHead.Length);
            // Only what arrives within 10 ms is read. A slower printer leaves the array empty, and
            // the length check below then skips the port.
            Thread.Sleep(10);
            nWaitingBytes = port.BytesToRead;
            byte[] readPrinterStatus = new byte[nWaitingBytes];
            port.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            if (nWaitingBytes > 0 && (readPrinterStatus[nWaitingBytes - 1] == 0x16 || readPrinterStatus[nWaitingBytes - 1] == 0x1E))
            {
                cmdPrintHead = new byte[] { 0x1D, 0x49, 0x43 };       //basic command for reading printer status/device name for COM
                port.Write(cmdPrintHead, 0, cmdPrintHead.Length);

                // Read printer output
                List<byte> productNameBytes = new List<byte>();
                while (true)
                {
                    byte[] productNameByte = new byte[1];
                    port.Read(productNameByte, 0, 1);
                    if (productNameByte[0] != 0x5F)
                    {
                        productNameBytes.Add(productNameByte[0]);
                        if (productNameByte[0] == 0x00)
                            break;
                    }                  
                }

                cmdPrintHead = new byte[] { 0x1D, 0x49, 0x42 };
                port.Write(cmdPrintHead, 0, cmdPrintHead.Length);

                // Read printer output
                List<byte> manufacturerBytes = new List<byte>();
                while (true)
                {
                    byte[] manufacturerByte = new byte[1];
                    port.Read(manufacturerByte, 0, 1);
                    if (manufacturerByte[0] != 0x5F)
                    {
                        manufacturerBytes.Add(manufacturerByte[0]);
                        if (manufacturerByte[0] == 0x00)
                            break;
                    }                   
                }

                // All four lists grow together and only for a recognized port, so one index refers
                // to the same printer in each list.
                productNameList.Add(System.Text.Encoding.ASCII.GetString(productNameBytes.ToArray()));
                manufacturerList.Add(System.Text.Encoding.ASCII.GetString(manufacturerBytes.ToArray()));

                commPortNameList.Add(port.PortName);
                commPortBaudRateList.Add(port.BaudRate);
            }
        }

        /// <summary>
        /// Each SerialPort.Read returns once at least one byte arrives, or throws TimeoutException
        /// after the port's ReadTimeout.
        /// </summary>
        public virtual int CheckForCom(SerialPort port)
        {
            byte[] cmdPrinterStatus = { 0x10, 0x04, 0x01 };
            port.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            byte[] readPrinterStatus = new byte[1];
            port.Read(readPrinterStatus, 0, readPrinterStatus.Length);

            if (readPrinterStatus[0] == 0x00)
            {
                Logger.Current.Debug("不支持指令");
                return PrinterStatusCode.UnknownError;
            }

            PrinterStatusModel model1 = new PrinterStatusModel(readPrinterStatus[0]);

            cmdPrinterStatus = new byte[] { 0x10, 0x04, 0x02 };
            port.Write(cmdPrinterStatus, 0, cmdPrinterStatus.Length);
            readPrinterStatus = new byte[1];
            port.Read(readPrinterStatus, 0, readPrinterStatus.Length);
            if (readPrinterStatus[0] == 0x00)
            {
                Logger.Current.Debug("不支持指令");
                return PrinterStatusCode.UnknownError;
            }

            PrinterOfflineStateModel model2 = new PrinterOfflineStateModel(readPrinterStatus[0]);

            return CommonClass.GetPrinterStatusCode(model1, model2);
        }

        public virtual int CheckAfterForCom(SerialPort port)
        {
            byte[] bodyPaperOut = new byte[] { 0x1D, 0x49, 0x01 };
            port.Write(bodyPaperOut, 0, bodyPaperOut.Length);
            byte[] paperOutData = new byte[1];
            port.Read(paperOutData, 0, 1);
            return this.CheckForCom(port);
        }

        #endregion
        #region Windows

        /// <summary>
        /// Lists installed Windows printers minus WindowsPrinterOperation.VirtualPrinterList, using
        /// the printer name as its product name and manufacturer too.
        /// </summary>
        public virtual void FindDevicesForWindows(ref List<string> winPrinterList, ref List<string> productNameList, ref List<string> manufacturerList)
        {
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                if (!WindowsPrinterOperation.VirtualPrinterList.Contains(printer))
                {
                    winPrinterList.Add(printer);
                    productNameList.Add(printer);
                    manufacturerList.Add(printer);
                }
            }
        }

        /// <summary>
        /// The work-offline property is checked first, so an offline printer reports Offline
        /// whatever WindowsPrinterHelper would return.
        /// </summary>
        public virtual int CheckForWindows(string printerName)
        {
            if (RawPrinterHelper.GetPrinterPropertyWorkOffline(printerName))
            {
                return PrinterStatusCode.Offline;
            }
            return G.DeskCommon.Api.WindowsPrinterHelper.GetPrinterStatusCode(printerName);
        }

        /// <summary>
        /// Polls once a second while the status is Working and returns the first other status. t
        /// counts down exactly as in CheckAfterForUSB.
        /// </summary>
        public virtual int CheckAfterForWindows(string printerName)
        {
            int t = CommonClass.PrintTimeOut;
            while ((t = t - 1000) > 0)
            {
                int status = this.CheckForWindows(printerName);
                if (status == PrinterStatusCode.Working)
                {
                    Thread.Sleep(1000);
                }
                else
                {
                    return status;
                }
            }
            // Running out of time while the printer still reports Working, or having no checks at
            // all, counts as Success.
            return PrinterStatusCode.Success;
        }

        #endregion
    }
}
