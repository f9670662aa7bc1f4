/*
 * Prints to printers installed in Windows by their names and sends raw bytes through the spooler
 * using RawPrinterHelper. Status checks and discovery belong to the IInstructionSet for the named
 * instruction set. This class only sets the order of the calls and copies the content into
 * unmanaged memory for the send.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using System;
using System.Collections.Generic;

namespace G.DeskCommon.Printer
{
    public static class WindowsPrinterOperation
    {
        public static List<string> VirtualPrinterList = new List<string>() { "Microsoft Print To PDF", "Microsoft XPS Document Writer", "Microsoft Shared Fax Driver", "Send to Microsoft OneNote" };
        /// <summary>
        /// Passes the caller's lists to the instruction set, which fills them.
        /// </summary>
        public static void FindDevices(ref List<string> winPrinterList, ref List<string> productNameList, ref List<string> manufacturerList, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            instructionSet.FindDevicesForWindows(ref winPrinterList, ref productNameList, ref manufacturerList);
        }
        /// <summary>
        /// Checks status, sends the raw bytes through the Windows spooler, then returns the
        /// post-print check; a failed send returns its own code.
        /// </summary>
        public static int Print(string printerName, byte[] printContent, string instructionSetName)
        {
            // Starts at zero, so finally frees memory only if the allocation was reached.
            IntPtr unmanagedPointer = new IntPtr(0);
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                int readResult = instructionSet.CheckForWindows(printerName);
                if (readResult != PrinterStatusCode.Success)
                {
                    return readResult;
                }
                // The content is copied into CoTaskMem because SendBytesToPrinter takes a pointer
                // and a byte count.
                unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(printContent.Length);
                System.Runtime.InteropServices.Marshal.Copy(printContent, 0, unmanagedPointer, printContent.Length);
                readResult = RawPrinterHelper.SendBytesToPrinter(printerName, unmanagedPointer, printContent.Length);
                if (readResult != PrinterStatusCode.Success)
                {
                    return readResult;
                }
                return instructionSet.CheckAfterForWindows(printerName);
            }
            catch (Exception ex)
            {
                // Exceptions from the checks, the allocation or the send are logged and give
                // UnknownError.
                Logger.Current.Error(ex);
                return PrinterStatusCode.UnknownError;
            }
            finally
            {
                // Frees the buffer on every path after the allocation, including the early
                // returns.
                if (unmanagedPointer != System.IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(unmanagedPointer);
                }
            }
        }
        /// <summary>
        /// Returns only the instruction set's status check for the named printer. This class sends
        /// nothing itself.
        /// </summary>
        public static int Check(string printerName, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            return instructionSet.CheckForWindows(printerName);
        }
    }
}
