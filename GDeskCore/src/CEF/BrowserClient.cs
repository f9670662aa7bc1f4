/*
 * Connects one shared WebBrowser control to every per-browser CEF callback. The constructor builds
 * one handler per category, each holding the same control, and the Get overrides return those same
 * instances whenever CEF asks. Categories without a custom handler fall back to the base
 * implementation. Messages from other processes are dispatched by name: "MainForm" and "ADS" go to
 * the control's main-form channel, and "IME" switches native input-method composition on or off
 * for the browser window.
 */
using System;
using System.Text;

using Xilium.CefGlue;
using CommonUtils;
using G.DeskCore.Common;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace G.DeskCore.CEF
{
    public class BrowserClient : CefClient
    {
        private readonly Control.WebBrowser _core;

        private readonly CefContextMenuHandler _browserContextMenuHandler;
        private readonly CefKeyboardHandler _browserKeyboardHandler;
        private readonly CefRequestHandler _browserRequestHandler;
        private readonly CefLoadHandler _browserLoadHandler;
        private readonly CefLifeSpanHandler _lifeSpanHandler;
        private readonly CefDisplayHandler _displayHandler;
        private readonly CefFocusHandler _focusHandler;
        private readonly CefDownloadHandler _downloadHandler;
        public BrowserClient(Control.WebBrowser core)
        {
            this._core = core;
            this._browserContextMenuHandler = new BrowserContextMenuHandler(core);
            this._browserKeyboardHandler = new BrowserKeyboardHandler(core);
            this._browserRequestHandler = new BrowserRequestHandler(core);
            this._browserLoadHandler = new BrowserLoadHandler(core);
            this._lifeSpanHandler = new BrowserLifeSpanHandler(core);
            this._displayHandler = new BrowserDisplayHandler(core);
            this._focusHandler= new BrowserFocusHandler(core);
            this._downloadHandler = new BrowserDownloadHandler(core);
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return this._lifeSpanHandler;
        }

        protected override CefContextMenuHandler GetContextMenuHandler()
        {
            return _browserContextMenuHandler;
        }

        protected override CefKeyboardHandler GetKeyboardHandler()
        {
            return _browserKeyboardHandler;
        }

        protected override CefRequestHandler GetRequestHandler()
        {
            return _browserRequestHandler;
        }

        protected override CefDisplayHandler GetDisplayHandler()
        {
            return _displayHandler;
        }

        /// <summary>
        /// Input-method context saved when the first "IME" message detaches it from the browser
        /// window, so it can be reattached later; zero means none has been captured yet.
        /// </summary>
        private IntPtr hIMC = IntPtr.Zero;
        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // Both names use the same layout: argument 0 is the command and argument 1 is JSON
            // text, as built by MessageProgress.SendMainForm.
            if (message.Name == "MainForm" || message.Name == "ADS")
            {
                //接收render发送过来的消息，传给主页窗体处理
                var jsonParam = message.Arguments.GetString(1);
                // An empty JSON argument forwards the command with null parameters instead of
                // trying to parse it.
                if (string.IsNullOrEmpty(jsonParam))
                {
                    this._core.Send2MainForm(message.Arguments.GetString(0), null);
                }
                else
                {
                    // Argument 1 must hold a JSON object, because the parsed result is cast to
                    // JObject.
                    this._core.Send2MainForm(message.Arguments.GetString(0), (JObject)JsonConvert.DeserializeObject(jsonParam));
                }
            }
            else if (message.Name == "IME")
            {
                // The first "IME" message always detaches the window's current context by
                // associating zero, whatever its flag, and keeps the context that was returned.
                if (hIMC == IntPtr.Zero)
                {
                    hIMC = Imm32.ImmAssociateContext(browser.GetHost().GetWindowHandle(), IntPtr.Zero);
                }
                // A true flag reattaches the saved context and enables composition. A false flag
                // associates no context and disables it.
                if (message.Arguments.GetBool(0))
                {
                    // If no context was ever captured, an enable request does nothing.
                    if (IntPtr.Zero != hIMC)
                    {
                        Imm32.ImmAssociateContextEx(browser.GetHost().GetWindowHandle(), hIMC, Imm32.ImmAssociateContextExFlags.IACE_DEFAULT);
                    }
                }
                else
                {
                    Imm32.ImmAssociateContextEx(browser.GetHost().GetWindowHandle(), IntPtr.Zero, Imm32.ImmAssociateContextExFlags.IACE_DEFAULT);
                }
            }
            // The base implementation is called for every message, including the ones handled
            // above, and its result is returned.
            return base.OnProcessMessageReceived(browser, sourceProcess, message);
        }


        protected override CefLoadHandler GetLoadHandler()
        {
            return this._browserLoadHandler;
        }

        protected override CefFocusHandler GetFocusHandler()
        {
            return this._focusHandler;
        }

        protected override CefDownloadHandler GetDownloadHandler()
        {
            return this._downloadHandler;
        }

        protected override CefDialogHandler GetDialogHandler()
        {
            return base.GetDialogHandler();
        }

        protected override CefFindHandler GetFindHandler()
        {
            return base.GetFindHandler();
        }

        protected override CefDragHandler GetDragHandler()
        {
            return base.GetDragHandler();
        }

        protected override CefGeolocationHandler GetGeolocationHandler()
        {
            return base.GetGeolocationHandler();
        }

        protected override CefJSDialogHandler GetJSDialogHandler()
        {
            return base.GetJSDialogHandler();
        }

        protected override CefRenderHandler GetRenderHandler()
        {
            return base.GetRenderHandler();
        }

    }
}
