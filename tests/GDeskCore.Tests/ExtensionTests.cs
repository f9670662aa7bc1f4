/*
 * Drives the page-facing objects (device, mScreen, clipboard, ldc, localCache,
 * navigator.splashscreen) by calling them through Support from a live CEF page. Each test then
 * pumps the message loops until a callback fires or the window changes. Printer tests aim the
 * calls at a local PrinterDevice and compare the bytes it received with the decoded receipt. Tests
 * that change the setup file read it first and write that copy back in finally. Tests that open a
 * ShellForm finish by sending device.exit and waiting for disposal. Log checks attach a
 * MemoryAppender before the call that should log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using EscPosPrinter;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCore;
using G.DeskCore.Control;
using log4net.Appender;
using Xilium.CefGlue;
using Xunit;

namespace GDeskCore.Tests
{
    public class ExtensionTests
    {
        /// <summary>
        /// Receipt64 holds these same bytes as Base64 text, which is the form the print calls take.
        /// A device that decodes and forwards the payload must therefore end up holding exactly
        /// Receipt.
        /// </summary>
        private static readonly byte[] Receipt = Encoding.ASCII.GetBytes("\x1B@Coffee  3.50\n");
        private static readonly string Receipt64 = Convert.ToBase64String(Receipt);

        public ExtensionTests()
        {
            // xUnit builds a fresh instance for each test, so this runs before every test and each
            // one starts with the same PrintTimeOut.
            CommonClass.PrintTimeOut = 2000;
        }

        /// <summary>
        /// Gives a page for tests that need only the page's global objects and no ShellForm.
        /// </summary>
        private static CefBrowser Page()
        {
            return Support.Open("about:blank").WebBrowser.CefBrowser;
        }

        private static MemoryAppender Log()
        {
            // The appender is added to the logger behind Logger.Current, so it captures only
            // events logged after this call. The cast throws if that logger is not a log4net
            // Hierarchy Logger.
            var log = new MemoryAppender();
            ((log4net.Repository.Hierarchy.Logger)Logger.Current.Logger).AddAppender(log);
            return log;
        }

        private static void Exit(ShellForm form)
        {
            // Closes the window the way page script would, then pumps until the form is disposed
            // so the test ends with it gone.
            Support.Call(form.cefWebBrowser.WebBrowser.CefBrowser, "device.exit");
            Support.Pump(() => form.IsDisposed);
        }

        [Fact]
        public void Device_NetworkAndBluetoothPrinters_AnswerThroughTheCallback()
        {
            var page = Page();
            using (var printer = new PrinterDevice().Start())
            {
                // With PrinterDevice listening on this host and port, the lookup must answer code
                // 0 together with a string productName.
                var found = Support.Await(page, "device.findWifiPrinter", "127.0.0.1", printer.Port, "pos/esc");
                Assert.Equal(0, Support.Code(found));
                Assert.True(found.GetValue("productName").IsString);
                Assert.Equal(0, Support.Code(Support.Await(page, "device.checkWifiPrinter", "127.0.0.1", printer.Port, "pos/esc")));
                Assert.Equal(0, Support.Code(Support.Await(page, "device.printWifi", "127.0.0.1", printer.Port, Receipt64, "pos/esc")));
                // The callback can fire before every byte has arrived. The test therefore pumps
                // until at least Receipt.Length bytes are there, then compares them all, and any
                // extra bytes would fail the equality.
                Support.Pump(() => printer.Printed.Length >= Receipt.Length);
                Assert.Equal(Receipt, printer.Printed);
            }
            using (var printer = new PrinterDevice().Start())
            {
                // The variable describes one device whose address is 00:11:22:AA:BB:CC and whose
                // last field is this listener's port. printBt, given that address without colons,
                // must reach this PrinterDevice.
                Environment.SetEnvironmentVariable("BT_DEVICES", "POS80|00:11:22:AA:BB:CC|680|" + printer.Port);
                try
                {
                    Assert.Equal(0, Support.Code(Support.Await(page, "device.printBt", "001122AABBCC", false, "", Receipt64, "pos/esc")));
                    Support.Pump(() => printer.Printed.Length >= Receipt.Length);
                    Assert.Equal(Receipt, printer.Printed);
                }
                finally
                {
                    // Cleared in finally, so a failed assertion doesn't leave the device list set
                    // for the rest of the run.
                    Environment.SetEnvironmentVariable("BT_DEVICES", null);
                }
            }
        }

        [Fact]
        public void Device_MissingOrWrongArgument_Answers301AtOnce()
        {
            var page = Page();
            // Too few arguments means there is no callback to answer, so the ArgumentsError comes
            // back as the call's own return value.
            Assert.Equal(ApiStatusCode.ArgumentsError, Support.Code(Support.Call(page, "device.printWifi", "127.0.0.1")));
            var callback = new Support.Fn();
            // With a full argument list but a payload that isn't Base64, the error goes to the
            // callback. callback.Args is read without pumping, so that answer must arrive during
            // the call itself.
            Support.Call(page, "device.printWifi", "127.0.0.1", 9100, "not base64!", "pos/esc", callback);
            Assert.Equal(ApiStatusCode.ArgumentsError, Support.Code(callback.Args[0]));
        }

        [Fact]
        public void Device_SerialPortThatDoesNotExist_AnswersItsOperationsCode()
        {
            var page = Page();
            // Each operation answers with its own enum's ConnectFailed: the scale call uses
            // ScaleStatusCode, while checkDisplay and printCom use PrinterStatusCode.
            Assert.Equal(ScaleStatusCode.ConnectFailed, Support.Code(Support.Await(page, "device.getWeight", "COM99", 9600)));
            Assert.Equal(PrinterStatusCode.ConnectFailed, Support.Code(Support.Await(page, "device.checkDisplay", "COM99", 9600)));
            Assert.Equal(PrinterStatusCode.ConnectFailed, Support.Code(Support.Await(page, "device.printCom", "COM99", 9600, Receipt64, "pos/esc")));
        }

        [Fact]
        public void Device_CallThatThrows_IsLoggedAndAnsweredUnknownError()
        {
            var log = Log();
            // The exception thrown inside this print call must be logged as a TypeLoadException
            // and reported as UnknownError, not passed up to the page.
            Assert.Equal(PrinterStatusCode.UnknownError, Support.Code(Support.Await(Page(), "device.printUsb", @"\\?\usb#vid_0fe6&pid_811e", Receipt64, "pos/esc")));
            Assert.Contains(log.GetEvents(), e => e.MessageObject is TypeLoadException);
        }

        [Fact]
        public void Device_WindowCommands_ChangeTheWindowAndTheSetupFile()
        {
            var setup = new SetupXml();
            // The commands below persist their effect to the setup file, so its current content is
            // kept and restored in finally.
            var saved = setup.Read();
            var form = Support.Shell(AppTerminalType.Pos, "about:blank");
            var page = form.cefWebBrowser.WebBrowser.CefBrowser;
            try
            {
                Support.Call(page, "device.fullScreen");
                // The pump waits for both the borderless window and IsFullScreen "1" in the file.
                Support.Pump(() => form.FormBorderStyle == FormBorderStyle.None && setup.Read().IsFullScreen == "1");
                Support.Call(page, "device.maxScreen");
                Support.Pump(() => form.FormBorderStyle == FormBorderStyle.Sizable && setup.Read().IsFullScreen == "0");
                // The version string is stored as given in IsPosSetup, because the window was made
                // for a Pos terminal.
                Support.Call(page, "device.setAppInstalled", "1.2.3");
                Support.Pump(() => setup.Read().IsPosSetup == "1.2.3");
                Exit(form);
            }
            finally
            {
                setup.Write(saved);
            }
        }

        [Fact]
        public void CloseButton_AsksThePagesExitHandler_UntilANavigationDropsIt()
        {
            var form = Support.Shell(AppTerminalType.Pos, "about:blank");
            var page = form.cefWebBrowser.WebBrowser.CefBrowser;
            var onExit = new Support.Fn();
            // With an exit handler registered, the close button calls that handler instead of
            // closing the window.
            Support.Call(page, "device.registerExitAppEvent", onExit);
            PressClose(form);
            Support.Pump(() => onExit.Calls == 1);
            // One more message pass gives any close that would follow the handler a chance to
            // happen before IsDisposed is checked.
            Application.DoEvents();
            Assert.False(form.IsDisposed);
            // Navigating drops the registration, so the next close goes through and Calls stays at
            // 1.
            page.GetMainFrame().LoadUrl("about:blank");
            PressClose(form);
            Support.Pump(() => form.IsDisposed);
            Assert.Equal(1, onExit.Calls);
        }

        private static void PressClose(Form form)
        {
            // Feeds WM_SYSCOMMAND with SC_CLOSE to ShellForm's non-public DefWndProc by
            // reflection, so the form's own close handling runs without a real click on the title
            // bar.
            object[] message = { Message.Create(form.Handle, (int)Win32.WM.WM_SYSCOMMAND, (IntPtr)Win32.Win32API.SC_CLOSE, IntPtr.Zero) };
            typeof(ShellForm).GetMethod("DefWndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, message);
        }

        [Fact]
        public void MScreen_ShowOpensSubMonitors_WhosePageReachesTheMainWindow()
        {
            // The test fails rather than skips on a single screen. show opens one SubMonitorForm
            // for each screen beyond the first.
            Assert.True(Screen.AllScreens.Length > 1, "needs two screens (Xvfb +xinerama)");
            var form = Support.Shell(AppTerminalType.Pos, "about:blank");
            var page = form.cefWebBrowser.WebBrowser.CefBrowser;
            var onMessage = new Support.Fn();
            Support.Call(page, "device.registerScreenMessage", onMessage);
            Support.Call(page, "mScreen.show", "about:blank?second");
            Support.Pump(() => Application.OpenForms.OfType<SubMonitorForm>().Count() == Screen.AllScreens.Length - 1);
            var second = Application.OpenForms.OfType<SubMonitorForm>().First().Controls.OfType<CefWebBrowser>().First().WebBrowser.CefBrowser;
            Assert.Equal("about:blank?second", second.GetMainFrame().Url);

            // jumpPage, sent from the second screen, navigates the main window's page to the url
            // in the object.
            Support.Call(second, "mScreen.send", "jumpPage", Json(second, "{\"url\":\"about:blank?jumped\"}"));
            Support.Pump(() => page.GetMainFrame().Url == "about:blank?jumped");
            // A "message" send reaches the handler registered through registerScreenMessage, which
            // receives the parsed object as its first argument.
            Support.Call(second, "mScreen.send", "message", Json(second, "{\"total\":\"3.50\"}"));
            Support.Pump(() => onMessage.Calls == 1);
            Assert.Equal("3.50", onMessage.Args[0].GetValue("total").GetStringValue());
            Exit(form);
            // Exiting the main window must have closed every sub-monitor as well.
            Assert.Empty(Application.OpenForms.OfType<SubMonitorForm>());
        }

        private static CefV8Value Json(CefBrowser page, string json)
        {
            // Parses inside the given page, so the resulting object lives in the same V8 context
            // as the send call that receives it.
            return Support.Call(page, "JSON.parse", json);
        }

        [Fact]
        public void Clipboard_SetTextThenGetText_GivesTheTextBack()
        {
            var page = Page();
            Support.Call(page, "clipboard.setText", "receipt 42");
            // Round-trips through the system clipboard: getText must return exactly what setText
            // put there.
            Assert.Equal("receipt 42", Support.Call(page, "clipboard.getText").GetStringValue());
        }

        [Fact]
        public void Ldc_GivesThisMachinesMacAndOs()
        {
            var info = Support.Call(Page(), "ldc.getDeviceInfo");
            // deviceId is a MAC address in upper-case hex pairs joined by colons, for example
            // 00:1A:2B:3C:4D:5E.
            Assert.Matches("^([0-9A-F]{2}:){5}[0-9A-F]{2}$", info.GetValue("deviceId").GetStringValue());
            Assert.Equal(Environment.OSVersion.VersionString, info.GetValue("os").GetStringValue());
        }

        [Fact]
        public void LocalCache_StoresAPage_ThatTheResourceHandlerServesWithItsType()
        {
            // Binding port 0 makes the OS pick a free loopback port, which is then released for
            // HttpListener, since a prefix needs a concrete port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                // This thread answers only one request, the fetch made by store. A 200 for the
                // later /local-cache/ load therefore has to come from the program's cache handler.
                new Thread(() =>
                {
                    var context = server.GetContext();
                    var body = Encoding.UTF8.GetBytes("{\"menu\":1}");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }) { IsBackground = true }.Start();
                var page = Page();
                Assert.Equal(0, Support.Code(Support.Await(page, "localCache.store", "http://127.0.0.1:" + port + "/app/menu.json")));
                // The /local-cache/ path on the same origin maps to the stored app/menu.json, and
                // it must be served with the type the server gave it.
                page.GetMainFrame().LoadUrl("http://127.0.0.1:" + port + "/local-cache/app/menu.json");
                Assert.Equal(200, page.Response.Status);
                Assert.Equal("application/json", page.Response.MimeType);
            }
        }

        [Fact]
        public void Splashscreen_HideHidesTheSplash_AndTheATMessageSetsTheTerminalType()
        {
            var form = Support.Shell(AppTerminalType.Office, "about:blank");
            var page = form.cefWebBrowser.WebBrowser.CefBrowser;
            // pnStartup is the splash panel, which is visible when the window has just opened.
            var splash = form.Controls["pnStartup"];
            Assert.True(splash.Visible);
            Support.Call(page, "navigator.splashscreen.hide");
            Support.Pump(() => !splash.Visible);
            // The terminal type reaches the renderer in the AT message, so the page reports the
            // Office type the window was made with.
            Assert.Equal((int)AppTerminalType.Office, Support.Call(page, "device.getAppTerminalType").GetIntValue());
            Exit(form);
        }

        [Fact]
        public void Focus_PasswordSwitchesImeOffAndBack_TextFieldOnPosAsksForTheKeyboard()
        {
            Support.Start();
            var probe = new Probe();
            // The browser is created with Probe as its client instead of a CefWebBrowser, so the
            // renderer's IME messages arrive directly in Probe.
            CefBrowserHost.CreateBrowser(CefWindowInfo.Create(), probe, new CefBrowserSettings(), "about:blank");
            // Argument 0 carries the terminal type. Sending it makes the renderer treat the page
            // as a Pos page for the focus checks.
            var at = CefProcessMessage.Create("AT");
            at.Arguments.SetInt(0, (int)AppTerminalType.Pos);
            probe.Browser.SendProcessMessage(CefProcessId.Renderer, at);
            // Focusing a password field sends IME false, and moving focus to a non-field sends IME
            // true. Probe.Ime records them in arrival order.
            probe.Browser.FocusNode(new CefDomNode("input", "type", "password"));
            probe.Browser.FocusNode(new CefDomNode("div"));
            Assert.Equal(new[] { false, true }, probe.Ime);
            // No keyboard is counted here (WMI), so a text field starts the on-screen keyboard,
            // which this machine lacks: the failed start is logged.
            var log = Log();
            probe.Browser.FocusNode(new CefDomNode("input", "type", "text"));
            Assert.Contains(log.GetEvents(), e => e.MessageObject is Win32Exception);
        }

        /// <summary>
        /// Records the renderer's IME messages to the browser.
        /// </summary>
        private class Probe : CefClient
        {
            /// <summary>
            /// Set in OnAfterCreated; null until the browser exists.
            /// </summary>
            public CefBrowser Browser;
            public List<bool> Ime = new List<bool>();
            private readonly LifeSpan _lifeSpan;

            public Probe()
            {
                _lifeSpan = new LifeSpan(this);
            }

            protected override CefLifeSpanHandler GetLifeSpanHandler()
            {
                return _lifeSpan;
            }

            protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
            {
                // Only IME messages are recorded, but returning true marks every message as
                // handled.
                if (message.Name == "IME")
                {
                    Ime.Add(message.Arguments.GetBool(0));
                }
                return true;
            }

            /// <summary>
            /// Hands the created browser back to its Probe, which is why Probe.Browser is available
            /// to the test at all.
            /// </summary>
            private class LifeSpan : CefLifeSpanHandler
            {
                private readonly Probe _probe;

                public LifeSpan(Probe probe)
                {
                    _probe = probe;
                }

                protected override void OnAfterCreated(CefBrowser browser)
                {
                    _probe.Browser = browser;
                }
            }
        }
    }
}
