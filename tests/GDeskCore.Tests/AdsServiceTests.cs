/*
 * Tests the ads print endpoint of the local HTTP server end to end inside real CEF windows. Start
 * opens a Pos main window, runs Program's private StartADS, and can install a generatePrintCode
 * function in the ads window's page. Request then calls /ads/print and parses the CallbackModel
 * answer, and Stop runs StopADS and closes the main window. The cases cover a page that answers, a
 * page without the function, a page that never answers, and reopening of the ads window.
 */
using System;
using System.Configuration;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using G.DeskCommon.Model;
using G.DeskCore;
using G.DeskCore.Common;
using G.DeskCore.Control;
using G.HttpServer;
using G.HttpServer.Ads;
using Newtonsoft.Json;
using Xilium.CefGlue;
using Xunit;

namespace GDeskCore.Tests
{
    public class AdsServiceTests
    {
        private const string Report = "http://127.0.0.1/report.html?no=7";
        /// <summary>
        /// The report URL is escaped so that its own query string stays a single url parameter
        /// beside count=2.
        /// </summary>
        private static readonly string Url = "http://127.0.0.1:" + ConfigurationManager.AppSettings["httpPort"] + "/ads/print?url=" + Uri.EscapeDataString(Report) + "&count=2";

        /// <summary>
        /// The ads page's generatePrintCode(url, count, id): answers err 0 with its code through ads.setGeneratedPrintCode.
        /// </summary>
        private class AdsPage : Support.Fn
        {
            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            {
                base.Execute(name, obj, arguments, out returnValue, out exception);
                // The id echoes the third argument; the first test checks that the main page gets
                // that same id together with code G0.
                var result = JsonConvert.SerializeObject(new { err = "0", id = arguments[2].GetStringValue(), code = "G0" });
                CefV8Context.GetCurrentContext().GetGlobal().GetValue("ads").GetValue("setGeneratedPrintCode").ExecuteFunction(null, new[] { CefV8ValueConvert.SerializeJson(result) });
                return true;
            }
        }

        private static void Program(string name)
        {
            // Reflection is needed because StartADS and StopADS are non-public static methods.
            typeof(ShellForm).Assembly.GetType("G.DeskCore.Program").GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        /// <summary>
        /// A Pos main window, then the service as Program starts it; page (if any) becomes the ads page's generatePrintCode.
        /// </summary>
        private static ShellForm Start(Support.Fn page)
        {
            var shell = Support.Shell(AppTerminalType.Pos, "about:blank");
            ShellForm.BrowserHost = shell;
            AppTerminal.RootUrl = "http://127.0.0.1:9/local/pos";
            Program("StartADS");
            // The function goes into the global scope of the ads window's main frame. When page is
            // null it is left out, which the 522 test and the reopen test rely on.
            var context = ((CefWebBrowser)AdsForm.BrowserHost.Controls[0]).WebBrowser.CefBrowser.GetMainFrame().V8Context;
            if (page != null)
            {
                context.GetGlobal().SetValue("generatePrintCode", CefV8Value.CreateFunction("generatePrintCode", page), CefV8PropertyAttribute.None);
            }
            return shell;
        }

        private static void Stop(ShellForm shell)
        {
            Program("StopADS");
            Support.Call(shell.cefWebBrowser.WebBrowser.CefBrowser, "device.exit");
            Support.Pump(() => shell.IsDisposed);
        }

        private static ADSPrinterCode.CallbackModel Request()
        {
            // The download runs on a pool thread while Support.Pump loops on this thread until it
            // completes; only then is call.Result read.
            var call = Task.Run(() => new WebClient().DownloadString(Url));
            Support.Pump(() => call.IsCompleted);
            return JsonConvert.DeserializeObject<ADSPrinterCode.CallbackModel>(call.Result);
        }

        [Fact]
        public void PrintRequest_PageAnswers_CallerSucceedsAndMainPageGetsTheCode()
        {
            var page = new AdsPage();
            var shell = Start(page);
            try
            {
                var mainPage = new Support.Fn();
                Support.Call(shell.cefWebBrowser.WebBrowser.CefBrowser, "ads.registerGeneratePrintCode", mainPage);
                var answer = Request();
                Assert.True(answer.IsSuccess);
                Assert.Equal("0", answer.PrinterCode);
                Assert.Equal(Report, page.Args[0].GetStringValue());
                // Args hold what the server passed to the page: the unescaped report URL, and the
                // count as an integer.
                Assert.Equal(2, page.Args[1].GetIntValue());
                Assert.Equal("G0", mainPage.Args[0].GetValue("code").GetStringValue());
                Assert.Equal(page.Args[2].GetStringValue(), mainPage.Args[0].GetValue("id").GetStringValue());
            }
            finally
            {
                Stop(shell);
            }
        }

        [Fact]
        public void PrintRequest_PageWithoutGeneratePrintCode_Answers522()
        {
            var shell = Start(null);
            try
            {
                var answer = Request();
                Assert.False(answer.IsSuccess);
                Assert.Equal(PrinterStatusCode.GeneratePosCodeNotFunction.ToString(), answer.PrinterCode);
            }
            finally
            {
                Stop(shell);
            }
        }

        [Fact]
        public void PrintRequest_NoAnswerInTime_Answers521()
        {
            var shell = Start(new Support.Fn());
            var timeout = BRIVIRIOWebServer.TimeoutMilliseconds;
            // A plain Fn never replies, so a 300 ms timeout makes the server give up quickly. The
            // static value is restored in finally for the other tests.
            BRIVIRIOWebServer.TimeoutMilliseconds = 300;
            try
            {
                var answer = Request();
                Assert.False(answer.IsSuccess);
                Assert.Equal(PrinterStatusCode.GeneratePosCodePageCrashed.ToString(), answer.PrinterCode);
            }
            finally
            {
                BRIVIRIOWebServer.TimeoutMilliseconds = timeout;
                Stop(shell);
            }
        }

        [Fact]
        public void AdsForm_ClosedReopens_StopADSClosesItAndThePort()
        {
            var shell = Start(null);
            var first = AdsForm.BrowserHost;
            // Closing the ads window disposes it, and a new visible one replaces it. After StopADS
            // the port no longer answers, so the download throws.
            first.Close();
            Assert.True(first.IsDisposed);
            Assert.NotSame(first, AdsForm.BrowserHost);
            Assert.True(AdsForm.BrowserHost.Visible);
            Stop(shell);
            Assert.True(AdsForm.BrowserHost.IsDisposed);
            Assert.Throws<WebException>(() => new WebClient().DownloadString(Url));
        }
    }
}
