/*
 * Implements the page's `device` object. Execute takes the callback from the last argument and
 * reads the positional arguments with AsyncCall's readers. Device work goes to AsyncCall.Run, so
 * Execute returns at once and the page gets {code, ...} later on the renderer thread. Window
 * commands go to the main form as process messages, and getAppTerminalType answers synchronously.
 * The page may register exit and screen-message handlers, which OnExitAppEvent and OnScreenMessage
 * later call in their saved contexts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xilium.CefGlue;
using G.DeskCommon.CardReader;
using G.DeskCommon.Model;
using G.DeskCommon.Printer;
using G.DeskCommon.Scale;
using G.DeskCore.Common;
using InTheHand.Net.Sockets;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `device` extension: the device library's calls, the window commands, the terminal type
    /// and the page's exit and screen-message handlers. Device calls answer through a callback
    /// (last argument) with {code, ...}.
    /// </summary>
    public class DeviceBrowserHandler : CefV8Handler
    {
        /// <summary>
        /// Set by the renderer's "AT" message.
        /// </summary>
        public AppTerminalType _AT = AppTerminalType.Pos;

        /// <summary>
        /// Null until registerExitAppEvent; UnregisterExitAppEvent resets it so the close button
        /// exits directly again.
        /// </summary>
        private CefAsyncFunctionModel _exitAppEvent;
        /// <summary>
        /// Null until registerScreenMessage; messages arriving before then are dropped.
        /// </summary>
        private CefAsyncFunctionModel _screenMessage;

        /// <summary>
        /// Each listed name needs a case in Execute; a name with no case reaches the default branch
        /// and returns false.
        /// </summary>
        public Javascript Javascript { get; } = new Javascript("device",
            "findUsbPrinters", "checkUsbPrinter", "printUsb",
            "findWifiPrinter", "checkWifiPrinter", "printWifi",
            "findBtPrinters", "checkBtPrinter", "printBt",
            "findComPrinters", "checkComPrinter", "printCom",
            "findWindowsPrinters", "checkWindowsPrinter", "printWindows",
            "findDisplays", "checkDisplay", "printDisplay",
            "findScales", "checkScale", "getWeight",
            "findCardReaders", "readCard",
            "commPrinterSafeClose", "commDisplaySafeClose", "commScaleSafeClose",
            "exit", "fullScreen", "maxScreen", "setAppInstalled", "getAppTerminalType",
            "registerExitAppEvent", "registerScreenMessage");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] a, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            // Only a function in the last position counts, so printUsb(path, content, set, cb) has
            // cb at index 3, where the readers below never look.
            var cb = AsyncCall.Callback(a);
            // Taken during the call, while a V8 context is current; the window commands send
            // through it.
            var browser = CefV8Context.GetCurrentContext().GetBrowser();
            // The fallback code for printer calls when the work throws; scale and card-reader
            // calls pass their own UnknownError codes.
            int unknown = PrinterStatusCode.UnknownError;
            try
            {
                switch (name)
                {
                    case "findUsbPrinters":
                        {
                            // Every argument is read before Run starts a thread, so a bad one
                            // throws here and is answered with 301 instead of starting the work.
                            var set = AsyncCall.Str(a, 0);
                            AsyncCall.Run(cb, unknown, () =>
                            {
                                // The library fills a preallocated 127-slot array; unused slots
                                // stay null and are filtered out below.
                                var devices = new PrinterDeviceModel[127];
                                int count = 0;
                                bool found = UsbPrinterOperation.FindDevices(ref devices, ref count, set);
                                // A false result still sends back whatever devices were filled in,
                                // just with code unknown.
                                return new
                                {
                                    code = found ? PrinterStatusCode.Success : unknown,
                                    devices = devices.Where(d => d != null).Select(d => new { devicePath = d.DevicePath, d.productName, d.manufacturer, vid = d.VID, pid = d.PID })
                                };
                            });
                            break;
                        }
                    case "checkUsbPrinter":
                        {
                            string path = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = UsbPrinterOperation.Check(path, set) });
                            break;
                        }
                    case "printUsb":
                        {
                            // Argument order is path, base64 content, set; the content sits at
                            // index 1, between the two strings.
                            string path = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 2);
                            var content = AsyncCall.Bytes(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = UsbPrinterOperation.Print(path, content, set) });
                            break;
                        }
                    case "findWifiPrinter":
                        {
                            string ip = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 2);
                            // The port must be a JavaScript integer; for example, 9100 passes but
                            // 9100.5 or "9100" gives 301.
                            int port = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, unknown, () =>
                            {
                                string productName = null, manufacturer = null;
                                // The library's own return code goes to the page unchanged,
                                // together with the names it filled in.
                                int code = WifiPrinterOperation.FindDevices(ip, port, ref productName, ref manufacturer, set);
                                return new { code, productName, manufacturer };
                            });
                            break;
                        }
                    case "checkWifiPrinter":
                        {
                            string ip = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 2);
                            int port = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = WifiPrinterOperation.Check(ip, port, set) });
                            break;
                        }
                    case "printWifi":
                        {
                            string ip = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 3);
                            int port = AsyncCall.Int(a, 1);
                            var content = AsyncCall.Bytes(a, 2);
                            AsyncCall.Run(cb, unknown, () => new { code = WifiPrinterOperation.Print(ip, port, content, set) });
                            break;
                        }
                    case "findBtPrinters":
                        {
                            var set = AsyncCall.Str(a, 0);
                            AsyncCall.Run(cb, unknown, () =>
                            {
                                var devices = new List<BluetoothDeviceInfo>();
                                List<string> manufacturers = new List<string>(), productNames = new List<string>();
                                BTPrinterOperation.FindDevices(ref devices, ref manufacturers, ref productNames, set);
                                // The code is always Success. The three lists are paired by index,
                                // so if the name lists are shorter than devices, the indexing
                                // throws in the work and Run answers with unknown.
                                return new
                                {
                                    code = PrinterStatusCode.Success,
                                    devices = devices.Select((d, i) => new { address = d.DeviceAddress.ToString(), name = d.DeviceName, authenticated = d.Authenticated, productName = productNames[i], manufacturer = manufacturers[i] })
                                };
                            });
                            break;
                        }
                    case "checkBtPrinter":
                        {
                            // Argument order is address, authenticated (a boolean), pin, set;
                            // printBt inserts the content at index 3.
                            string address = AsyncCall.Str(a, 0), pin = AsyncCall.Str(a, 2), set = AsyncCall.Str(a, 3);
                            bool authenticated = AsyncCall.Bool(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = BTPrinterOperation.Check(address, authenticated, pin, set) });
                            break;
                        }
                    case "printBt":
                        {
                            string address = AsyncCall.Str(a, 0), pin = AsyncCall.Str(a, 2), set = AsyncCall.Str(a, 4);
                            bool authenticated = AsyncCall.Bool(a, 1);
                            var content = AsyncCall.Bytes(a, 3);
                            AsyncCall.Run(cb, unknown, () => new { code = BTPrinterOperation.Print(address, authenticated, pin, content, set) });
                            break;
                        }
                    case "findComPrinters":
                        {
                            var set = AsyncCall.Str(a, 0);
                            AsyncCall.Run(cb, unknown, () =>
                            {
                                // Ports, baud rates, manufacturers and product names are joined by
                                // position, so entry i of each describes the same port.
                                List<string> ports = new List<string>(), manufacturers = new List<string>(), productNames = new List<string>();
                                var baudRates = new List<int>();
                                CommPrinterOperation.FindDevices(ref ports, ref baudRates, ref manufacturers, ref productNames, set);
                                return new
                                {
                                    code = PrinterStatusCode.Success,
                                    devices = ports.Select((p, i) => new { portName = p, baudRate = baudRates[i], productName = productNames[i], manufacturer = manufacturers[i] })
                                };
                            });
                            break;
                        }
                    case "checkComPrinter":
                        {
                            string port = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 2);
                            int baudRate = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = CommPrinterOperation.Check(port, baudRate, set) });
                            break;
                        }
                    case "printCom":
                        {
                            string port = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 3);
                            int baudRate = AsyncCall.Int(a, 1);
                            var content = AsyncCall.Bytes(a, 2);
                            AsyncCall.Run(cb, unknown, () => new { code = CommPrinterOperation.Print(port, baudRate, content, set) });
                            break;
                        }
                    case "findWindowsPrinters":
                        {
                            var set = AsyncCall.Str(a, 0);
                            AsyncCall.Run(cb, unknown, () =>
                            {
                                // The ref lists go to the library as printers, productNames,
                                // manufacturers, the same order the result reads them by index.
                                List<string> printers = new List<string>(), productNames = new List<string>(), manufacturers = new List<string>();
                                WindowsPrinterOperation.FindDevices(ref printers, ref productNames, ref manufacturers, set);
                                return new
                                {
                                    code = PrinterStatusCode.Success,
                                    devices = printers.Select((p, i) => new { name = p, productName = productNames[i], manufacturer = manufacturers[i] })
                                };
                            });
                            break;
                        }
                    case "checkWindowsPrinter":
                        {
                            string printer = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = WindowsPrinterOperation.Check(printer, set) });
                            break;
                        }
                    case "printWindows":
                        {
                            string printer = AsyncCall.Str(a, 0), set = AsyncCall.Str(a, 2);
                            var content = AsyncCall.Bytes(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = WindowsPrinterOperation.Print(printer, content, set) });
                            break;
                        }
                    // Takes no arguments, only the callback. Without one, Run throws
                    // ArgumentException and 301 comes back as the return value.
                    case "findDisplays":
                        AsyncCall.Run(cb, unknown, () =>
                        {
                            string[] ports;
                            CommDisplayOperation.FindDevices(out ports);
                            // ports is whatever the library set through out, and is sent with
                            // Success.
                            return new { code = PrinterStatusCode.Success, ports };
                        });
                        break;
                    case "checkDisplay":
                        {
                            var port = AsyncCall.Str(a, 0);
                            int baudRate = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, unknown, () => new { code = CommDisplayOperation.Check(port, baudRate) });
                            break;
                        }
                    case "printDisplay":
                        {
                            var port = AsyncCall.Str(a, 0);
                            int baudRate = AsyncCall.Int(a, 1);
                            var content = AsyncCall.Bytes(a, 2);
                            AsyncCall.Run(cb, unknown, () => new { code = CommDisplayOperation.Print(port, baudRate, content) });
                            break;
                        }
                    case "findScales":
                        // Scale calls fall back to ScaleStatusCode.UnknownError instead of the
                        // printer code.
                        AsyncCall.Run(cb, ScaleStatusCode.UnknownError, () =>
                        {
                            string[] ports;
                            CommScaleOperation.FindDevices(out ports);
                            return new { code = ScaleStatusCode.Success, ports };
                        });
                        break;
                    case "checkScale":
                        {
                            var port = AsyncCall.Str(a, 0);
                            int baudRate = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, ScaleStatusCode.UnknownError, () => new { code = CommScaleOperation.Check(port, baudRate) });
                            break;
                        }
                    case "getWeight":
                        {
                            var port = AsyncCall.Str(a, 0);
                            int baudRate = AsyncCall.Int(a, 1);
                            AsyncCall.Run(cb, ScaleStatusCode.UnknownError, () =>
                            {
                                string weight = null;
                                // weight stays null unless the library sets it, and is sent as it
                                // is next to the library's code.
                                int code = CommScaleOperation.GetWeight(port, baudRate, ref weight);
                                return new { code, weight };
                            });
                            break;
                        }
                    case "findCardReaders":
                        {
                            var protocol = AsyncCall.Str(a, 0);
                            AsyncCall.Run(cb, CardReaderStatusCode.UnknownError, () =>
                            {
                                var devices = new List<string>();
                                // protocol is passed through to the library unchanged.
                                bool found = PCSCCardReaderOperation.FindDevices(ref devices, protocol);
                                // Even when nothing throws, a false result is reported with
                                // CardReaderStatusCode.UnknownError.
                                return new { code = found ? CardReaderStatusCode.Success : CardReaderStatusCode.UnknownError, devices };
                            });
                            break;
                        }
                    case "readCard":
                        {
                            string path = AsyncCall.Str(a, 0), protocol = AsyncCall.Str(a, 1);
                            AsyncCall.Run(cb, CardReaderStatusCode.UnknownError, () =>
                            {
                                string uid;
                                // The code and uid returned are exactly what the library produced.
                                int code = PCSCCardReaderOperation.Read(path, protocol, out uid);
                                return new { code, uid };
                            });
                            break;
                        }
                    case "commPrinterSafeClose":
                        // The three SafeClose calls run synchronously on the page's thread, take
                        // no callback and return nothing to the page.
                        CommPrinterOperation.CommSafeClose();
                        break;
                    case "commDisplaySafeClose":
                        CommDisplayOperation.CommSafeClose();
                        break;
                    case "commScaleSafeClose":
                        CommScaleOperation.CommSafeClose();
                        break;
                    case "exit":
                    case "fullScreen":
                    case "maxScreen":
                        // Forwarded by name to the main form with no arguments; the page gets no
                        // return value.
                        MessageProgress.SendMainForm(browser, name);
                        break;
                    case "setAppInstalled":
                        // The version is sent as JSON {"version": ...}; a missing or non-string
                        // version gives 301.
                        MessageProgress.SendMainForm(browser, name, JsonConvert.SerializeObject(new { version = AsyncCall.Str(a, 0) }));
                        break;
                    case "getAppTerminalType":
                        // The enum's integer value, which reflects the last "AT" message and is
                        // Pos until one arrives.
                        returnValue = CefV8Value.CreateInt((int)_AT);
                        break;
                    case "registerExitAppEvent":
                        // The handler must be a function in the last position; otherwise the throw
                        // expression leads to 301. Registering again replaces the earlier handler.
                        _exitAppEvent = new CefAsyncFunctionModel(CefV8Context.GetCurrentContext(), cb ?? throw new ArgumentException("handler"));
                        break;
                    case "registerScreenMessage":
                        _screenMessage = new CefAsyncFunctionModel(CefV8Context.GetCurrentContext(), cb ?? throw new ArgumentException("handler"));
                        break;
                    default:
                        // Unknown names are left unhandled by returning false.
                        return false;
                }
            }
            catch (ArgumentException)
            {
                // Argument errors from every case land here, including Run's missing-callback
                // check. With no callback, the 301 object is the return value.
                returnValue = AsyncCall.ArgumentsError(cb);
            }
            return true;
        }

        /// <summary>
        /// The close button: the page's exit handler decides; with none registered the window
        /// closes.
        /// </summary>
        public void OnExitAppEvent(CefBrowser browser)
        {
            // With no handler registered, the close button sends "exit" to the main form itself.
            if (_exitAppEvent == null)
            {
                MessageProgress.SendMainForm(browser, "exit");
                return;
            }
            // The handler gets no arguments; closing is then up to the page, for example by
            // calling device.exit.
            AsyncCall.Call(_exitAppEvent, () => new CefV8Value[0]);
        }

        /// <summary>
        /// A message from the second screen's page: the data as an object when it is JSON, else
        /// as text.
        /// </summary>
        public void OnScreenMessage(CefBrowser browser, string data)
        {
            // Dropped silently when the page has not registered a handler.
            if (_screenMessage == null)
            {
                return;
            }
            AsyncCall.Call(_screenMessage, () =>
            {
                try
                {
                    // The value is built inside the saved context. If parsing fails, for example
                    // for plain text like hello, the raw string is passed instead.
                    return new[] { CefV8ValueConvert.SerializeJson(data) };
                }
                catch
                {
                    return new[] { CefV8Value.CreateString(data) };
                }
            });
        }

        /// <summary>
        /// After this, the close button exits directly without asking the page.
        /// </summary>
        public void UnregisterExitAppEvent()
        {
            _exitAppEvent = null;
        }
    }
}
