/*
 * Drives printers on serial ports: it scans every port at a set of baud rates, checks status, and
 * runs print jobs that check the printer before and after writing. The scan opens a separate
 * short-lived SerialPort for each port and rate. Print and Check reuse one static SerialPort, set
 * it up for the call and close it in finally, so unlike the display port it does not stay open
 * between calls. All protocol traffic belongs to the IInstructionSet made from the instruction-set
 * name, including whether a scanned port counts as a printer and what goes into the lists.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using System;
using System.Collections.Generic;

namespace G.DeskCommon.Printer
{
    public static class CommPrinterOperation
    {
        /// <summary>
        /// Shared by Print, Check and CommSafeClose. Print and Check each close it before they
        /// return.
        /// </summary>
        public static System.IO.Ports.SerialPort comm = new System.IO.Ports.SerialPort();

        /// <summary>
        /// The rates tried, in this order, for every port during FindDevices. For example, 3 ports
        /// give 15 open attempts.
        /// </summary>
        public static int[] BaudRateList = new int[] { 9600, 19200, 38400, 57600, 115200 };

        /// <summary>
        /// The lists are only passed to the instruction set, which decides what, if anything, to
        /// append for each port and rate. Nothing here clears them.
        /// </summary>
        public static void FindDevices(ref List<string> commPortNameList, ref List<int> commPortBaudRateList, ref List<string> manufacturerList, ref List<string> productNameList, string instructionSetName)
        {
            string[] ports = System.IO.Ports.SerialPort.GetPortNames();
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            foreach (var item in ports)
            {
                foreach (var baudRateItem in BaudRateList)
                {
                    // This local port hides the static field, so scanning leaves the shared port
                    // alone.
                    System.IO.Ports.SerialPort comm = new System.IO.Ports.SerialPort();
                    try
                    {
                        comm.PortName = item;
                        comm.BaudRate = baudRateItem;
                        // A 200 ms timeout per read or write keeps each probe short across the
                        // many port and rate pairs.
                        comm.WriteTimeout = 200;
                        comm.ReadTimeout = 200;
                        comm.Open();
                        // Waits 10 ms after opening before the instruction set probes the port.
                        System.Threading.Thread.Sleep(10);
                        instructionSet.FindDevicesForCom(comm, ref commPortNameList, ref commPortBaudRateList, ref manufacturerList, ref productNameList);
                    }
                    catch
                    {
                        // Any failure, whether in opening or in probing, moves on to the next rate
                        // without logging.
                        continue;
                    }
                    finally
                    {
                        // Closes the port in finally, which runs even when continue is taken.
                        if (comm.IsOpen)
                        {
                            comm.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The shared port must be closed on entry, because setting PortName or calling Open on an
        /// open port throws. A port that cannot be set up or opened is logged and reported as
        /// ConnectFailed.
        /// </summary>
        public static int Print(string portName, int baudRate, byte[] content, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                comm.PortName = portName;
                comm.BaudRate = baudRate;
                comm.ReadTimeout = CommonClass.PrintTimeOut;
                comm.WriteTimeout = CommonClass.PrintTimeOut;
                comm.Open();
                if (comm.IsOpen)
                {
                    try
                    {
                        // Writes only when the pre-check returns Success. Otherwise the check's code is
                        // returned.
                        int readResult = instructionSet.CheckForCom(comm);
                        if (readResult != PrinterStatusCode.Success)
                        {
                            return readResult;
                        }
                        comm.Write(content, 0, content.Length);
                        // The post-write check's code, including Success, becomes the result as
                        // is.
                        return instructionSet.CheckAfterForCom(comm);
                    }
                    catch (Exception ex)
                    {
                        // Failures after opening, in the checks or the write, give
                        // ReadOrWriteFailed. Failures while setting up or opening reach the outer
                        // catch and give ConnectFailed.
                        Logger.Current.Error(ex);
                        return PrinterStatusCode.ReadOrWriteFailed;
                    }
                }
                return PrinterStatusCode.ConnectFailed;
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                return PrinterStatusCode.ConnectFailed;
            }
            finally
            {
                // Runs for every return, so the shared port is closed after every print attempt.
                if (comm.IsOpen)
                {
                    comm.Close();
                }
            }
        }
        /// <summary>
        /// Opens the shared port, returns the instruction set's status code and closes the port
        /// again in finally. Setup and open failures give ConnectFailed, and failures during the
        /// check give ReadOrWriteFailed.
        /// </summary>
        public static int Check(string portName, int baudRate, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                comm.PortName = portName;
                comm.BaudRate = baudRate;
                comm.ReadTimeout = CommonClass.PrintTimeOut;
                comm.WriteTimeout = CommonClass.PrintTimeOut;
                comm.Open();
                if (comm.IsOpen)
                {
                    try
                    {
                        return instructionSet.CheckForCom(comm);
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Error(ex);
                        return PrinterStatusCode.ReadOrWriteFailed;
                    }
                }
                return PrinterStatusCode.ConnectFailed;
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                return PrinterStatusCode.ConnectFailed;
            }
            finally
            {
                if (comm.IsOpen)
                {
                    comm.Close();
                }
            }
        }
        /// <summary>
        /// Closes the shared port if it is still open. An exception on close is logged, not thrown.
        /// </summary>
        public static void CommSafeClose()
        {
            try
            {
                if (comm.IsOpen)
                {
                    comm.Close();
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Error("串口打印机关闭异常：" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
    }
}
