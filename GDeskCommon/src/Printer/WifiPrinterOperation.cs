/*
 * Talks to network printers over TCP at an IP address and port: it identifies the model, checks
 * status, and runs print jobs that check the printer before and after writing. Each method
 * connects asynchronously and waits at most CommonClass.PrintTimeOut for the connection. It sets
 * the same value as the stream's read and write timeouts, then passes the NetworkStream to the
 * IInstructionSet built from the instruction-set name. Failures come back as PrinterStatusCode
 * values rather than exceptions.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using System;
using System.Net.Sockets;

namespace G.DeskCommon.Printer
{
    /// <summary>
    /// Network printers over TCP. Each call opens its own connection and tears it down in finally,
    /// or at once when the connect fails.
    /// </summary>
    public static class WifiPrinterOperation
    {
        /// <summary>
        /// Clears both outputs first, so the caller gets empty strings whenever identification
        /// fails or does not fill them.
        /// </summary>
        public static int FindDevices(string ip, int port, ref string productName, ref string manufacturer, string instructionSetName)
        {
            productName = string.Empty;
            manufacturer = string.Empty;
            TcpClient ipClient = new TcpClient();
            NetworkStream ns = null;
            // Waits at most PrintTimeOut ms for the connection. Both a timeout and a failed
            // connect give ConnectFailed.
            var ar = ipClient.BeginConnect(ip, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CommonClass.PrintTimeOut)))
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            if (!ipClient.Connected)
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            // The instruction set is built only after a successful connect.
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                ns = ipClient.GetStream();
                if (ns.CanWrite && ns.CanRead)
                {
                    ns.WriteTimeout = CommonClass.PrintTimeOut;
                    ns.ReadTimeout = CommonClass.PrintTimeOut;
                    // Success is returned once FindDevicesForWifi finishes, whatever it put into
                    // productName and manufacturer, which may still be empty.
                    instructionSet.FindDevicesForWifi(ns, ref productName, ref manufacturer);
                    return PrinterStatusCode.Success;
                }
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and give UnknownError. The outputs keep whatever was set
                // before the throw.
                Logger.Current.Error(ex);
                return PrinterStatusCode.UnknownError;
            }
            finally
            {
                // Runs on every return from the try. It closes the stream, finishes the connect
                // while still connected, then closes the socket and the client.
                if (ns != null)
                {
                    ns.Close();
                }
                if (ipClient.Connected)
                {
                    ipClient.EndConnect(ar);
                }
                if (ipClient != null)
                {
                    ipClient.Client.Close();
                    ipClient.Close();
                }
            }
        }
        /// <summary>
        /// Writes only when the pre-check returns Success. The result is the post-print check, and any
        /// exception gives ReadOrWriteFailed.
        /// </summary>
        public static int Print(string ip, int port, byte[] printContent, string instructionSetName)
        {
            TcpClient ipClient = new TcpClient();
            NetworkStream ns = null;
            // ar is kept for the EndConnect in finally.
            var ar = ipClient.BeginConnect(ip, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CommonClass.PrintTimeOut)))
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            if (!ipClient.Connected)
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                ns = ipClient.GetStream();
                if (ns.CanWrite && ns.CanRead)
                {
                    ns.WriteTimeout = CommonClass.PrintTimeOut;
                    ns.ReadTimeout = CommonClass.PrintTimeOut;
                    int readResult = instructionSet.CheckForWifi(ns);
                    if (readResult != PrinterStatusCode.Success)
                    {
                        return readResult;
                    }
                    ns.Write(printContent, 0, printContent.Length);
                    return instructionSet.CheckAfterPrintForWifi(ns);
                }
                // A stream that cannot both read and write gives ReadOrWriteFailed, and nothing is
                // sent.
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            catch
            {
                // Exceptions here are not logged.
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            finally
            {
                if (ns != null)
                {
                    ns.Close();
                }
                if (ipClient.Connected)
                {
                    ipClient.EndConnect(ar);
                }
                if (ipClient != null)
                {
                    ipClient.Client.Close();
                    ipClient.Close();
                }
            }
        }
        /// <summary>
        /// Connects and cleans up the same way as Print, but runs only the pre-check and returns
        /// its code.
        /// </summary>
        public static int Check(string ip, int port, string instructionSetName)
        {
            TcpClient ipClient = new TcpClient();
            NetworkStream ns = null;
            var ar = ipClient.BeginConnect(ip, port, null, null);
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CommonClass.PrintTimeOut)))
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            if (!ipClient.Connected)
            {
                ipClient.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                ns = ipClient.GetStream();
                if (ns.CanWrite && ns.CanRead)
                {
                    ns.WriteTimeout = CommonClass.PrintTimeOut;
                    ns.ReadTimeout = CommonClass.PrintTimeOut;
                    return instructionSet.CheckForWifi(ns);
                }
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            catch
            {
                // Any exception, including a read past ReadTimeout, gives ReadOrWriteFailed
                // without logging.
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            finally
            {
                if (ns != null)
                {
                    ns.Close();
                }
                if (ipClient.Connected)
                {
                    ipClient.EndConnect(ar);
                }
                if (ipClient != null)
                {
                    ipClient.Client.Close();
                    ipClient.Close();
                }
            }
        }
    }
}
