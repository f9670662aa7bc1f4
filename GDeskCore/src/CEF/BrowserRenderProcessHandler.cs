/*
 * Runs in the CEF render process and connects page script to native handlers. When WebKit
 * initializes, it registers each handler's JavaScript as an extension, and each new script context
 * gets a navigator.splashscreen object. Focus changes switch the on-screen keyboard and send "IME"
 * messages to the browser process. Messages from the browser process go to the stored device and
 * ads handlers, or replace the terminal type that the keyboard logic reads. _deskHandler is
 * assigned only in OnWebKitInitialized, so the message and navigation callbacks that use it depend
 * on that having run first.
 */
using System;
using System.Text;
using Xilium.CefGlue;
using G.DeskCore.Plugin;
using G.DeskCommon;
using G.DeskCommon.Model;
using Newtonsoft.Json;

namespace G.DeskCore.CEF
{
    public class BrowserRenderProcessHandler : CefRenderProcessHandler
    {
        /// <summary>
        /// These instances are kept in fields so that later callbacks reach the same objects that
        /// were registered as extension handlers. Message handling uses _deskHandler and
        /// _adsBrowserHandler.
        /// </summary>
        private TestBrowserHandler _testHandler;
        private DeviceBrowserHandler _deskHandler;
        private CameraScannerBrowserHandler _cameraHandler;
        private ClipboardBrowserHandler _clipboardHandler;
        private ADSBrowserHandler _adsBrowserHandler;
        private LocalCacheBrowserHandler _localCacheHandler;
        private LDCBrowserHandler _ldcHandler;
        private MScreenBrowserHandler _mScreenHandler;
        /// <summary>
        /// This flag is true after an "IME" false message was sent for a password field. The next
        /// focus change away from a password field then sends one "IME" true message and clears the
        /// flag, so a re-enable is not sent on every focus change.
        /// </summary>
        private bool DisabledIME = false;

        /// <summary>
        /// The constructor and the "AT" message replace this value. Only Pos and Clerk open the
        /// keyboard in OnFocusedNodeChanged.
        /// </summary>
        private AppTerminalType _AT = AppTerminalType.Pos;

        public BrowserRenderProcessHandler(AppTerminalType at)
        {
            _AT = at;
        }

        protected override void OnUncaughtException(CefBrowser browser, CefFrame frame, CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace)
        {
            // Logs the failing source line, its line number and the message before the base
            // handling.
            Logger.Current.Error(string.Format("source:{0}    [line:{1}]    Message:{2}", exception.SourceLine, exception.LineNumber, exception.Message));
            base.OnUncaughtException(browser, frame, context, exception, stackTrace);
        }

        protected override void OnWebKitInitialized()
        {
            _testHandler = new TestBrowserHandler();
            // Each extension is registered under its handler's type name, with the script from
            // Javascript.Create() and the handler itself as the native handler.
            CefRuntime.RegisterExtension(_testHandler.GetType().Name, _testHandler.Javascript.Create(), _testHandler);
            //register local calls extension: device,clipboard,camera scanner
            _deskHandler = new DeviceBrowserHandler();
            CefRuntime.RegisterExtension(_deskHandler.GetType().Name, _deskHandler.Javascript.Create(), _deskHandler);
            _cameraHandler = new CameraScannerBrowserHandler();
            CefRuntime.RegisterExtension(_cameraHandler.GetType().Name, _cameraHandler.Javascript.Create(), _cameraHandler);
            _clipboardHandler = new ClipboardBrowserHandler();
            CefRuntime.RegisterExtension(_clipboardHandler.GetType().Name, _clipboardHandler.Javascript.Create(), _clipboardHandler);
            _adsBrowserHandler = new ADSBrowserHandler();
            CefRuntime.RegisterExtension(_adsBrowserHandler.GetType().Name, _adsBrowserHandler.Javascript.Create(), _adsBrowserHandler);
            _localCacheHandler = new LocalCacheBrowserHandler();
            CefRuntime.RegisterExtension(_localCacheHandler.GetType().Name, _localCacheHandler.Javascript.Create(), _localCacheHandler);
            _ldcHandler = new LDCBrowserHandler();
            CefRuntime.RegisterExtension(_ldcHandler.GetType().Name, _ldcHandler.Javascript.Create(), _ldcHandler);
            // The MScreen extension is registered only when IsEnabledMScreen returns true;
            // otherwise _mScreenHandler stays null.
            if (OSDevice.IsEnabledMScreen())
            {
                _mScreenHandler = new MScreenBrowserHandler();
                CefRuntime.RegisterExtension(_mScreenHandler.GetType().Name, _mScreenHandler.Javascript.Create(), _mScreenHandler);
            }

            base.OnWebKitInitialized();
        }

        protected override void OnBrowserCreated(CefBrowser browser)
        {
            base.OnBrowserCreated(browser);
        }

        /// <summary>
        /// Runs for every new script context. navigator.splashscreen is created first, with a
        /// NavigatorAccessor, and the hide function is then set on that object, so page script can
        /// call navigator.splashscreen.hide().
        /// </summary>
        protected override void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context)
        {

            CefV8Value g = context.GetGlobal();
            g.GetValue("navigator").SetValue("splashscreen", CefV8Value.CreateObject(new NavigatorAccessor()), CefV8PropertyAttribute.None);
            //binding splashscreen.hide method
            g.GetValue("navigator").GetValue("splashscreen").SetValue("hide", CefV8Value.CreateFunction("hide", new NavigatorBrowserHandler()), CefV8PropertyAttribute.None);


            base.OnContextCreated(browser, frame, context);
        }

        protected override void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node)
        {
            try
            {
                var show = false;
                // A focused password INPUT asks the browser process to turn the input method off.
                // Argument 0 is false.
                if (node != null && node.ElementTagName == "INPUT" && node.FormControlElementType == "password")
                {
                    CefProcessMessage processMessage = CefProcessMessage.Create("IME");
                    processMessage.Arguments.SetBool(0, false);
                    browser.SendProcessMessage(CefProcessId.Browser, processMessage);
                    DisabledIME = true;
                }
                else if (DisabledIME)
                {
                    // Focus has moved away from a password field after IME was disabled, so IME is
                    // turned back on once.
                    CefProcessMessage processMessage = CefProcessMessage.Create("IME");
                    processMessage.Arguments.SetBool(0, true);
                    browser.SendProcessMessage(CefProcessId.Browser, processMessage);
                    DisabledIME = false;
                }

                // The keyboard shows for a TEXTAREA, or for an INPUT of one of the listed
                // text-like types without a readonly attribute. A null node, any other element or
                // a readonly input leaves show false, which closes the keyboard. Example: type
                // "checkbox" gives show false, which leads to CloseKeyboard. The readonly check
                // applies only to INPUT.
                if (node != null)
                {
                    if (node.ElementTagName == "INPUT")
                    {
                        if (node.FormControlElementType == "text"
                            || node.FormControlElementType == "search"
                            || node.FormControlElementType == "tel"
                            || node.FormControlElementType == "url"
                            || node.FormControlElementType == "email"
                            || node.FormControlElementType == "date"
                            || node.FormControlElementType == "month"
                            || node.FormControlElementType == "week"
                            || node.FormControlElementType == "time"
                            || node.FormControlElementType == "datetime"
                            || node.FormControlElementType == "datetime-local"
                            || node.FormControlElementType == "number"
                            || node.FormControlElementType == "password")
                        {
                            //验证元素是否为只读元素
                            if (node.HasAttribute("readonly"))
                            {
                                show = false;
                            }
                            else
                            {
                                show = true;
                            }
                        }
                    }
                    else if (node.ElementTagName == "TEXTAREA")
                    {
                        show = true;
                    }
                }

                if (show)
                {
                    // For Pos, the keyboard always opens when KeyBoardCount returns 0. Otherwise
                    // it opens only when the setup value posKeyboard is "1". Clerk uses
                    // clerkKeyboard the same way. For Test and Office, show being true neither
                    // opens nor closes the keyboard.
                    if (_AT == AppTerminalType.Pos)
                    {
                        if (OSDevice.KeyBoardCount()==0)
                        {
                            OSDevice.OpenKeyboard();
                        }
                        else 
                        {
                            // The setup is read again on every focus change that should show the
                            // keyboard.
                            SetupXml currentDefine = new SetupXml();
                            if (currentDefine.Read().posKeyboard == "1")
                            {
                                OSDevice.OpenKeyboard();
                            }
                        }
                        
                    }
                    else if (_AT == AppTerminalType.Clerk)
                    {
                        if (OSDevice.KeyBoardCount()==0)
                        {
                            OSDevice.OpenKeyboard();
                        }
                        else 
                        {
                            SetupXml currentDefine = new SetupXml();
                            if (currentDefine.Read().clerkKeyboard =="1")
                            {
                                OSDevice.OpenKeyboard();
                            }
                        }
                        
                    }
                }
                else
                {
                    OSDevice.CloseKeyboard();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the base call below still runs.
                Logger.Current.Error(ex);
            }

            base.OnFocusedNodeChanged(browser, frame, node);
        }

        protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
        {
            // Dispatches on the message name. Unknown names do nothing here, and the result always
            // comes from the base call.
            if (message.Name == "OnExitApp")
            {
                _deskHandler.OnExitAppEvent(browser);
            }
            else if (message.Name == "OnScreenMessage")
            {
                _deskHandler.OnScreenMessage(browser, message.Arguments.GetString(0));
            }
            else if (message.Name == "AT")
            {
                // The terminal type arrives as an int and is cast to AppTerminalType. It is also
                // copied to the device handler so both use the same value.
                _AT = (AppTerminalType)message.Arguments.GetInt(0);
                _deskHandler._AT = _AT;
            }
            else if (message.Name == "AdsPrinter")
            {
                //调用AdsPrinter 
                // 报表URL\数量\请求ID
                CefFrame mainFrame = browser.GetMainFrame();
                string reportUrl = message.Arguments.GetString(0);
                string labelCount = message.Arguments.GetString(1);
                string requestID = message.Arguments.GetString(2);
                CefV8Value returnValue;
                CefV8Exception exception;
                // Evaluating the bare name checks that generatePrintCode exists in the main frame.
                // If evaluation reports an exception, an "ADS" message with
                // "setGeneratedPrintCode" and an error object carrying the status code and the
                // request ID goes back to the browser process instead.
                browser.GetMainFrame().V8Context.TryEval("generatePrintCode", out returnValue, out exception);
                if (exception != null)
                {
                    CefProcessMessage processMessage = CefProcessMessage.Create("ADS");
                    processMessage.Arguments.SetString(0, "setGeneratedPrintCode");
                    processMessage.Arguments.SetString(1, "{err:'" + PrinterStatusCode.GeneratePosCodeNotFunction + "', id:'" + requestID + "'}");
                    browser.SendProcessMessage(CefProcessId.Browser, processMessage);
                }
                else
                {
                    // URL and id are JSON-encoded into string literals, but labelCount is pasted
                    // into the script as it is, so it has to be a plain number.
                    mainFrame.ExecuteJavaScript("generatePrintCode(" + JsonConvert.SerializeObject(reportUrl) + "," + labelCount + "," + JsonConvert.SerializeObject(requestID) + ")", null, 0);
                }
            }
            else if (message.Name == "OnGeneratePrintCode")
            {
                // Hands the string argument from the browser process to the ads handler.
                _adsBrowserHandler.OnGeneratePrintCode(message.Arguments.GetString(0));
            }
            return base.OnProcessMessageReceived(browser, sourceProcess, message);
        }

        protected override bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect)
        {
            //go with  window.location or like <a href=""> ,not click
            _deskHandler.UnregisterExitAppEvent();
            return base.OnBeforeNavigation(browser, frame, request, navigation_type, isRedirect);
        }
    }
}
