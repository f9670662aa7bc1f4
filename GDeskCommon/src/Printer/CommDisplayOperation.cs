/*
 * Writes raw bytes to a customer display on a serial port, using one static SerialPort that stays
 * open between calls. Print and Check open the port only when it is closed or when a different
 * port name is requested. The baud rate and CommonClass.PrintTimeOut are applied only at that
 * moment, so a new baud rate for a port that is already open keeps the old rate. CommSafeClose
 * closes the port.
 */
using G.DeskCommon.Model;
using System;
using System.IO.Ports;

namespace G.DeskCommon.Printer
{
    public static class CommDisplayOperation
    {
        /// <summary>
        /// Shared by every call and left open after Print and Check return.
        /// </summary>
        public static SerialPort comm = new SerialPort();

        public static void FindDevices(out string[] ComPortName)
        {
            ComPortName = SerialPort.GetPortNames();
        }
        public static int Print(string portName, int baudRate, byte[] content)
        {
            try
            {
                // A request for another port name closes the open port first, because PortName
                // cannot be changed on an open port.
                if (portName != comm.PortName && comm.IsOpen)
                {
                    comm.Close();
                }
                if (!comm.IsOpen)
                {
                    comm.ReadTimeout = CommonClass.PrintTimeOut;
                    comm.WriteTimeout = CommonClass.PrintTimeOut;
                    comm.PortName = portName;
                    comm.BaudRate = baudRate;
                    try
                    {
                        // A failed Open is logged and gives ConnectFailed. A later failed write
                        // gives ReadOrWriteFailed instead.
                        comm.Open();
                    }
                    catch (Exception ex)
                    {
                        Logger.Current.Error(ex);
                        return PrinterStatusCode.ConnectFailed;
                    }
                }
                // Success means the bytes were handed to the port within WriteTimeout. No reply is
                // read.
                comm.Write(content, 0, content.Length);
                return PrinterStatusCode.Success;
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                return PrinterStatusCode.ReadOrWriteFailed;
            }
        }
        public static int Check(string portName, int baudRate)
        {
            if (portName != comm.PortName && comm.IsOpen)
            {
                comm.Close();
            }
            if (!comm.IsOpen)
            {
                comm.ReadTimeout = CommonClass.PrintTimeOut;
                comm.WriteTimeout = CommonClass.PrintTimeOut;
                comm.PortName = portName;
                comm.BaudRate = baudRate;
                try
                {
                    comm.Open();
                }
                catch (Exception ex)
                {
                    Logger.Current.Error(ex);
                    return PrinterStatusCode.ConnectFailed;
                }
            }
            // After Open succeeds the port is open, so the result depends on whether the port
            // could be opened.
            if (comm.IsOpen)
            {
                return PrinterStatusCode.Success;
            }
            return PrinterStatusCode.ConnectFailed;
        }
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
                // Logs the message and appends the inner exception's message, if there is one,
                // with no separator.
                Logger.Current.Error("串口客显关闭异常：" + ex.Message + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }
    }
}
