/*
 * Runs WiFi printer discovery, check and print against a local PrinterDevice over TCP on
 * 127.0.0.1. Each test starts its own device and disposes it, setting CoverOpen, PaperOut or
 * Offline to shape what the status query answers. The assertions compare return codes and the
 * bytes the device saw in Printed.
 */
using EscPosPrinter;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace GDeskCommon.Tests
{
    public class NetworkPrinterTests
    {
        private static readonly byte[] Receipt = Encoding.ASCII.GetBytes("\x1B@Coffee  3.50\n\x1DV\x00");

        public NetworkPrinterTests()
        {
            // PrintTimeOut is static, so each instance sets it again.
            CommonClass.PrintTimeOut = 2000;
        }

        [Fact]
        public void FindCheckPrint_ReadyPrinter_PrintsExactlyTheBytesSent()
        {
            using (PrinterDevice printer = new PrinterDevice().Start())
            {
                string name = null, maker = null;
                Assert.Equal(0, WifiPrinterOperation.FindDevices("127.0.0.1", printer.Port, ref name, ref maker, "pos/esc"));
                Assert.Equal(0, WifiPrinterOperation.Check("127.0.0.1", printer.Port, "pos/esc"));
                Assert.Equal(0, WifiPrinterOperation.Print("127.0.0.1", printer.Port, Receipt, "pos/esc"));
                Assert.Equal(Receipt, printer.Printed);
            }
        }

        [Theory]
        [InlineData("cover", 205)]
        [InlineData("paper", 201)]
        [InlineData("offline", 202)]
        public void Print_PrinterNotReady_AnswersItsStateAndPrintsNothing(string state, int expected)
        {
            // Exactly one flag is true in each case, and Printed stays empty because Print returns
            // the state before sending the receipt.
            using (PrinterDevice printer = new PrinterDevice().Start())
            {
                printer.CoverOpen = state == "cover";
                printer.PaperOut = state == "paper";
                printer.Offline = state == "offline";
                Assert.Equal(expected, WifiPrinterOperation.Print("127.0.0.1", printer.Port, Receipt, "pos/esc"));
                Assert.Empty(printer.Printed);
            }
        }

        [Fact]
        public void Print_ClosedPort_AnswersConnectFailed()
        {
            // Port 0 lets the system pick a free port. Stopping the listener leaves that port with
            // nothing listening, so the connect is refused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.Equal(PrinterStatusCode.ConnectFailed, WifiPrinterOperation.Print("127.0.0.1", port, Receipt, "pos/esc"));
        }

        [Fact]
        public void Print_PosEscAb_ChecksAgainAfterItsPauseAndPrints()
        {
            using (PrinterDevice printer = new PrinterDevice().Start())
            {
                Assert.Equal(0, WifiPrinterOperation.Print("127.0.0.1", printer.Port, Receipt, "pos/esc/ab"));
                Assert.Equal(Receipt, printer.Printed);
            }
        }

        [Fact]
        public void Print_LabelTsc_SendsNoStatusQueryAndPrintsEvenWithCoverOpen()
        {
            byte[] label = Encoding.ASCII.GetBytes("SIZE 40 mm,30 mm\r\nCLS\r\nTEXT 10,10,\"3\",0,1,1,\"Coffee\"\r\nPRINT 1\r\n");
            using (PrinterDevice printer = new PrinterDevice().Start())
            {
                printer.CoverOpen = true;
                // A checked instruction set would refuse to print with the cover open, so success
                // here shows that label/tsc sends without querying status.
                Assert.Equal(0, WifiPrinterOperation.Print("127.0.0.1", printer.Port, label, "label/tsc"));
                // Bytes may reach the device after Print returns, so this waits up to 2 seconds
                // for all of them.
                System.Threading.SpinWait.SpinUntil(() => printer.Printed.Length >= label.Length, 2000);
                Assert.Equal(label, printer.Printed);
            }
        }
    }
}
