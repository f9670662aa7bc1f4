/*
 * Talks to Bluetooth printers over the serial-port profile: it finds printers, checks their
 * status, and runs print jobs that check the printer before and after writing. Each operation
 * connects its own BluetoothClient to the SerialPort service at the target address, pairing first
 * if asked. It then hands the NetworkStream to the IInstructionSet that InstructionSetFactory
 * builds from the instruction-set name. The instruction set does the protocol work, such as status
 * queries and identifying the device. This class only connects, sets the read and write timeouts
 * to CommonClass.PrintTimeOut, maps failures to PrinterStatusCode values and closes what it
 * opened.
 */
using G.DeskCommon.Model;
using G.DeskCommon.Printer.InstructionSet;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace G.DeskCommon.Printer
{
    public static class BTPrinterOperation
    {
        /// <summary>
        /// Appends one entry to each of the three lists for every matching device that answers, so
        /// entries at the same index describe the same printer. The lists are appended to, not
        /// cleared, and belong to the caller.
        /// </summary>
        public static void FindDevices(ref List<BluetoothDeviceInfo> btPrinterDeviceList, ref List<string> manufacturerList, ref List<string> productNameList, string instructionSetName)
        {
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            BluetoothClient cli = new BluetoothClient();
            // DiscoverDevices blocks until the inquiry ends. This client is closed right after,
            // and each probe below uses a new client.
            BluetoothDeviceInfo[] devices = cli.DiscoverDevices();
            cli.Close();
            // No discovery result returns with the lists unchanged.
            if (devices == null)
            {
                return;
            }
            foreach (var item in devices)
            {
                // Only devices whose class-of-device major and minor codes equal these values are
                // probed. Other devices are skipped without connecting.
                if (((int)item.ClassOfDevice.MajorDevice == 0x600 && (int)item.ClassOfDevice.Device == 0x680) || (int)item.ClassOfDevice.MajorDevice == 0x1F00)
                {
                    BluetoothAddress address;
                    // Gets a BluetoothAddress by parsing the address text. A parse failure returns
                    // at once, so no device later in the array is probed either.
                    if (!BluetoothAddress.TryParse(item.DeviceAddress.ToString(), out address))
                    {
                        return;
                    }
                    BluetoothEndPoint ep = new BluetoothEndPoint(address, BluetoothService.SerialPort);
                    // Pairs with the fixed PIN only for devices that discovery reports as
                    // authenticated.
                    if (item.Authenticated)
                    {
                        BluetoothSecurity.PairRequest(address, "0000");
                    }
                    // Waits at most PrintTimeOut ms for the connection. A closed client cannot
                    // connect again, so each device gets its own, closed on every path.
                    cli = new BluetoothClient();
                    // A timeout or a connect that did not complete returns from the method, which
                    // ends the whole scan and not just this device.
                    if (!cli.BeginConnect(ep, null, null).AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CommonClass.PrintTimeOut)))
                    {
                        cli.Close();
                        return;
                    }
                    if (!cli.Connected)
                    {
                        cli.Close();
                        return;
                    }
                    NetworkStream ns = null;
                    try
                    {
                        ns = cli.GetStream();
                        if (ns.CanWrite && ns.CanRead)
                        {
                            ns.WriteTimeout = CommonClass.PrintTimeOut;
                            ns.ReadTimeout = CommonClass.PrintTimeOut;
                            string productName = string.Empty;
                            string manufacturer = string.Empty;
                            // The instruction set fills productName and manufacturer from the
                            // printer's replies, and they stay empty if it does not. The three
                            // Adds run only if this call does not throw.
                            instructionSet.FindDevicesForBT(ns, ref productName, ref manufacturer);
                            btPrinterDeviceList.Add(item);
                            manufacturerList.Add(manufacturer);
                            productNameList.Add(productName);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged and ends the scan. The finally block still
                        // closes this device's client.
                        Logger.Current.Error(ex);
                        return;
                    }
                    finally
                    {
                        cli.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Returns a PrinterStatusCode. The instruction-set checks return Success (0) for ready, and any
        /// other value is passed straight back to the caller.
        /// </summary>
        public static int Print(string address, bool authenticated, string pin, byte[] printContent, string instructionSetName)
        {
            // An address that cannot be parsed gives UnknownError before any pairing or
            // connection.
            BluetoothAddress ba;
            if (!BluetoothAddress.TryParse(address, out ba))
            {
                return PrinterStatusCode.UnknownError;
            }
            BluetoothEndPoint ep = new BluetoothEndPoint(ba, BluetoothService.SerialPort);
            if (authenticated)
            {
                BluetoothSecurity.PairRequest(ba, pin);
            }
            BluetoothClient cli = new BluetoothClient();
            NetworkStream ns = null;
            // ar is kept so the finally block can pass it to EndConnect.
            var ar = cli.BeginConnect(ep, null, null);
            // Waits at most PrintTimeOut ms. A timeout and a failed connect both give
            // ConnectFailed, and the client is closed at once because these returns come before
            // the try block.
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(CommonClass.PrintTimeOut)))
            {
                cli.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            if (!cli.Connected)
            {
                cli.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                // Pauses 300 ms after connecting before taking the stream.
                System.Threading.Thread.Sleep(300);
                ns = cli.GetStream();
                if (ns.CanWrite && ns.CanRead)
                {
                    ns.WriteTimeout = CommonClass.PrintTimeOut;
                    ns.ReadTimeout = CommonClass.PrintTimeOut;
                    // With both timeouts set, a read or write that runs past PrintTimeOut throws.
                    // The catch below turns that into ReadOrWriteFailed.
                    int readResult = instructionSet.CheckForBT(ns);
                    if (readResult != PrinterStatusCode.Success)
                    {
                        return readResult;
                    }
                    // Content is written only after the pre-check returns Success. The post-check result
                    // then decides the outcome.
                    ns.Write(printContent, 0, printContent.Length);
                    readResult = instructionSet.CheckAfterForBT(ns);
                    if (readResult != PrinterStatusCode.Success)
                    {
                        return readResult;
                    }
                }
                else
                {
                    // A stream that cannot both read and write gives ReadOrWriteFailed, and
                    // nothing is sent.
                    return PrinterStatusCode.ReadOrWriteFailed;
                }
                // A further 300 ms pause happens while the connection is still open. The
                // connection is closed in finally after Success is chosen.
                System.Threading.Thread.Sleep(300);
                return PrinterStatusCode.Success;
            }
            catch (Exception ex)
            {
                // Exceptions from the stream or the instruction set are logged and reported as
                // ReadOrWriteFailed.
                Logger.Current.Error(ex);
                return PrinterStatusCode.ReadOrWriteFailed;
            }
            finally
            {
                // Runs for every return inside the try, including the early check failures. It
                // closes the stream, finishes the pending connect if still connected, then closes
                // the socket and the client.
                if (ns != null)
                {
                    ns.Close();
                }
                if (cli.Connected)
                {
                    cli.EndConnect(ar);
                }
                if (cli != null)
                {
                    cli.Client.Close();
                    cli.Close();
                }
            }
        }
        /// <summary>
        /// Uses the blocking Connect with no timeout of its own. Any connect exception is logged
        /// and reported as ConnectFailed.
        /// </summary>
        public static int Check(string address, bool authenticated, string pin, string instructionSetName)
        {
            // Parses the address and pairs in the same way as Print.
            BluetoothAddress ba;
            if (!BluetoothAddress.TryParse(address, out ba))
            {
                return PrinterStatusCode.UnknownError;
            }
            BluetoothEndPoint ep = new BluetoothEndPoint(ba, BluetoothService.SerialPort);
            if (authenticated)
            {
                BluetoothSecurity.PairRequest(ba, pin);
            }
            BluetoothClient cli = new BluetoothClient();
            NetworkStream ns = null;
            try
            {
                cli.Connect(ep);
            }
            catch(Exception ex)
            {
                Logger.Current.Error(ex);
                cli.Close();
                return PrinterStatusCode.ConnectFailed;
            }
            IInstructionSet instructionSet = InstructionSetFactory.Create(instructionSetName);
            try
            {
                // A Connect that returned without throwing but left the client disconnected gives
                // ConnectFailed. The finally block still closes the client.
                if (!cli.Connected)
                {
                    return PrinterStatusCode.ConnectFailed;
                }
                ns = cli.GetStream();
                if (ns.CanWrite && ns.CanRead)
                {
                    ns.WriteTimeout = CommonClass.PrintTimeOut;
                    ns.ReadTimeout = CommonClass.PrintTimeOut;
                    // The instruction set's status code is returned as is. This method writes
                    // nothing itself beyond what CheckForBT sends.
                    return instructionSet.CheckForBT(ns);
                }
                else
                {
                    return PrinterStatusCode.ReadOrWriteFailed;
                }
            }
            catch
            {
                // Unlike Print, exceptions from the stream or the check are not logged and give
                // UnknownError.
                return PrinterStatusCode.UnknownError;
            }
            finally
            {
                if (ns != null)
                {
                    ns.Close();
                }
                cli.Close();
            }
        }
    }
}
