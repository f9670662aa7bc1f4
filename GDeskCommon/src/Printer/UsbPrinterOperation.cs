/*
 * Talks to USB printers through a device path that it opens with CreateFile. The IInstructionSet
 * for the named instruction set handles discovery and status checks. Print opens a read-write
 * handle, checks status, writes the content with WriteFile, checks again and closes the handle.
 * Check runs only the first status check.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using System;

namespace G.DeskCommon.Printer
{
    public class UsbPrinterOperation
    {
        /// <summary>
        /// Discovery belongs wholly to the instruction set. Its bool result and the filled array
        /// and count are passed back as is.
        /// </summary>
        public static bool FindDevices(ref PrinterDeviceModel[] printerDevice, ref int numberOfDevicesFound, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            return instructionSet.FindDevicesForUSB(ref printerDevice, ref numberOfDevicesFound);
        }
        public static int Print(string printerPath, byte[] printContent, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            IntPtr hPrinterFile = Kernel32Api.CreateFile(printerPath, Kernel32Api.GENERIC_WRITE | Kernel32Api.GENERIC_READ,
                    Kernel32Api.FILE_SHARE_READ | Kernel32Api.FILE_SHARE_WRITE, IntPtr.Zero, Kernel32Api.OPEN_EXISTING,
                    0, IntPtr.Zero);
            // -1 is the invalid-handle value that CreateFile returns on failure, and it is
            // reported as ConnectFailed.
            if (hPrinterFile.ToInt32() == -1)
            {
                return PrinterStatusCode.ConnectFailed;
            }
            // A failed pre-check closes the handle and returns its code without writing.
            int readResult = instructionSet.CheckForUSB(hPrinterFile);
            if (readResult != PrinterStatusCode.Success)
            {
                Kernel32Api.CloseHandle(hPrinterFile);
                return readResult;
            }
            uint ret = 0;
            // If WriteFile returns false, the handle is closed and the result is
            // ReadOrWriteFailed.
            if (!Kernel32Api.WriteFile(hPrinterFile, printContent, (uint)printContent.Length, ref ret, IntPtr.Zero))
            {
                Kernel32Api.CloseHandle(hPrinterFile);
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            // The post-write check's code becomes the result. The handle is closed and there is a
            // 300 ms pause before returning.
            readResult = instructionSet.CheckAfterForUSB(hPrinterFile);
            Kernel32Api.CloseHandle(hPrinterFile);
            System.Threading.Thread.Sleep(300);
            return readResult;
        }
        public static int Check(string printerPath, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            IntPtr hPrinterFile = Kernel32Api.CreateFile(printerPath, Kernel32Api.GENERIC_WRITE | Kernel32Api.GENERIC_READ,
                    Kernel32Api.FILE_SHARE_READ | Kernel32Api.FILE_SHARE_WRITE, IntPtr.Zero, Kernel32Api.OPEN_EXISTING,
                    0, IntPtr.Zero);
            if (hPrinterFile.ToInt32() == -1)
            {
                return PrinterStatusCode.ConnectFailed;
            }
            int readResult = instructionSet.CheckForUSB(hPrinterFile);
            // Closes the handle whatever the check returned.
            Kernel32Api.CloseHandle(hPrinterFile);
            return readResult;
        }
    }
}
