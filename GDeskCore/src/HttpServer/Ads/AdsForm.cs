/*
 * Keeps an offscreen browser on the ads page for the print web service. BRIVIRIOWebServer calls
 * Print with a request id, and Print sends an "AdsPrinter" process message to the renderer. The
 * page's "setGeneratedPrintCode" result arrives through ProcessMessageReceived. That result
 * completes the waiting web request and is forwarded to the main shell page. Closing the form
 * closes its browser and, unless CloseNotRestart was used, opens a new AdsForm in BrowserHost.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCore;
using G.DeskCore.Common;
using G.DeskCore.Control;
using G.DeskCore.CEF.EventArgs;
using G.DeskCommon.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace G.HttpServer.Ads
{
    /// <summary>
    /// The hidden browser on the ads page: turns print requests into generated print code.
    /// </summary>
    public class AdsForm : Form
    {
        /// <summary>
        /// The instance the web server prints through; it is replaced on every restart, so read it
        /// at each use.
        /// </summary>
        public static AdsForm BrowserHost;

        private readonly string _url;
        private readonly CefWebBrowser cefWebBrowser;
        private bool _notRestart = false;

        public AdsForm(string url)
        {
            _url = url;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            // Placed at -2000,-2000 so the window and its browser exist without being visible.
            Bounds = new Rectangle(-2000, -2000, 400, 600);
            cefWebBrowser = new CefWebBrowser();
            cefWebBrowser.Dock = DockStyle.Fill;
            cefWebBrowser.StartUrl = url;
            cefWebBrowser.WebBrowser.ProcessMessageReceived += new EventHandler<ProcessMessageEventArgs>(WebBrowser_ProcessMessageReceived);
            Controls.Add(cefWebBrowser);
            FormClosing += new FormClosingEventHandler(AdsForm_FormClosing);
        }

        /// <summary>
        /// Hands a request to the page's generatePrintCode (report URL, count, request id) on the form's thread.
        /// </summary>
        public void Print(string url, string count, string id)
        {
            // Returns at once; the web server's thread waits on the request id until the page
            // answers.
            BeginInvoke(new MethodInvoker(() =>
            {
                CefProcessMessage message = CefProcessMessage.Create("AdsPrinter");
                message.Arguments.SetString(0, url);
                message.Arguments.SetString(1, count);
                message.Arguments.SetString(2, id);
                // CefBrowser is null until the browser's Created event has fired.
                cefWebBrowser.WebBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, message);
            }));
        }

        public void CloseNotRestart()
        {
            _notRestart = true;
            Close();
        }

        /// <summary>
        /// The page's result {err, id, msg, ...}: err "0" is success, any other err is the error code.
        /// </summary>
        private void WebBrowser_ProcessMessageReceived(object sender, ProcessMessageEventArgs e)
        {
            if (e.Message == "setGeneratedPrintCode")
            {
                // err fills both fields, so err "0" gives IsSuccess true with PrinterCode "0",
                // while err "5" gives IsSuccess false with PrinterCode "5".
                var err = e.Args.Value<string>("err");
                BRIVIRIOWebServer.Current.Complete(e.Args.Value<string>("id"), new ADSPrinterCode.CallbackModel
                {
                    IsSuccess = err == "0",
                    Time = DateTime.Now,
                    ErrorMsg = e.Args.Value<string>("msg"),
                    PrinterCode = err
                });
                // The whole result is also sent as JSON text to the main shell page's browser
                // under the name "OnGeneratePrintCode".
                MessageProgress.SendBrowser(((ShellForm)ShellForm.BrowserHost).cefWebBrowser.WebBrowser.CefBrowser, "OnGeneratePrintCode", e.Args.ToString(Formatting.None));
            }
        }

        private void AdsForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The old browser is closed before any replacement form creates its own.
            cefWebBrowser.WebBrowser.Close();
            if (!_notRestart)
            {
                // The new form gets the same URL and becomes the host that later prints go to.
                BrowserHost = new AdsForm(_url);
                BrowserHost.Show();
            }
        }
    }
}
