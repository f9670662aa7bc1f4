/*
 * Drives Bluetooth discovery, check and print against three PrinterDevice emulators: two printers
 * and a phone, each listening on its own port. The constructor publishes them to the radio through
 * BT_DEVICES, so FindDevices should list only the printers, and the bytes of a print land in the
 * matching emulator's Printed. xUnit builds a new instance for each test, so every test gets fresh
 * emulators, and Dispose closes them afterwards.
 */
using EscPosPrinter;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using InTheHand.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Text;
using Xunit;

namespace GDeskCommon.Tests
{
    public class BluetoothPrinterTests : IDisposable
    {
        private readonly PrinterDevice _printer = new PrinterDevice(0, "BT58", "StandIn").Start();
        private readonly PrinterDevice _printer2 = new PrinterDevice(0, "BT80", "StandIn").Start();
        private readonly PrinterDevice _phone = new PrinterDevice().Start();

        public BluetoothPrinterTests()
        {
            CommonClass.PrintTimeOut = 2000;
            // Field initializers run before this body, so the Port values are already bound here.
            // Entries are split by ';' and fields by '|', in the order name, address, a code,
            // port.
            Environment.SetEnvironmentVariable("BT_DEVICES", "Phone|AA:BB:CC:DD:EE:01|5A020C|" + _phone.Port + ";Printer|00:11:22:33:44:55|040680|" + _printer.Port
                + ";Printer2|00:11:22:33:44:56|040680|" + _printer2.Port);
        }

        public void Dispose()
        {
            _printer.Dispose();
            _printer2.Dispose();
            _phone.Dispose();
        }

        [Fact]
        public void FindCheckPrint_PrintersInRange_EachNamedFromGsIAndPrints()
        {
            List<BluetoothDeviceInfo> devices = new List<BluetoothDeviceInfo>();
            List<string> makers = new List<string>(), names = new List<string>();
            BTPrinterOperation.FindDevices(ref devices, ref makers, ref names, "pos/esc");
            Assert.Equal(new[] { "001122334455", "001122334456" }, devices.ConvertAll(d => d.DeviceAddress.ToString()));
            // Names and makers keep a trailing NUL, as the emulators send them.
            Assert.Equal(new[] { "BT58\0", "BT80\0" }, names);
            Assert.Equal(new[] { "StandIn\0", "StandIn\0" }, makers);
            Assert.Empty(_phone.Printed);

            byte[] receipt = Encoding.ASCII.GetBytes("Tea  2.80\n");
            Assert.Equal(0, BTPrinterOperation.Check("00:11:22:33:44:55", false, "0000", "pos/esc"));
            Assert.Equal(0, BTPrinterOperation.Print("00:11:22:33:44:55", true, "0000", receipt, "pos/esc"));
            Assert.Equal(receipt, _printer.Printed);
        }

        [Fact]
        public void CheckAndPrint_AddressThatDoesNotParse_AnswerUnknownError()
        {
            // A string that doesn't parse as an address gives UnknownError, while a well-formed
            // address with no device in range gives ConnectFailed in the next test.
            Assert.Equal(PrinterStatusCode.UnknownError, BTPrinterOperation.Check("printer-1", false, "0000", "pos/esc"));
            Assert.Equal(PrinterStatusCode.UnknownError, BTPrinterOperation.Print("printer-1", false, "0000", new byte[] { 0x41 }, "pos/esc"));
        }

        [Fact]
        public void Print_AddressNotInRange_AnswersConnectFailed()
        {
            Assert.Equal(PrinterStatusCode.ConnectFailed, BTPrinterOperation.Print("00:11:22:33:44:66", false, "0000", new byte[] { 0x41 }, "pos/esc"));
        }
    }
}
