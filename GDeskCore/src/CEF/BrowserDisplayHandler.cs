/*
 * Passes the page's title changes to the control and writes each JavaScript console message to the
 * Webview log with its source and line number. Console display otherwise falls back to CEF's base
 * behavior.
 */
using Xilium.CefGlue;
using G.DeskCommon;

namespace G.DeskCore.CEF
{
    public class BrowserDisplayHandler : CefDisplayHandler
    {
        private readonly Control.WebBrowser _core;

        public BrowserDisplayHandler(Control.WebBrowser core)
        {
            this._core = core;
        }

        #region CefDisplayHandler 成员
        protected override bool OnConsoleMessage(CefBrowser browser, string message, string source, int line)
        {
            // Every console message is logged at info level, whatever its severity in the page.
            Logger.Webview.Info(string.Format("source:{0}    [line:{1}]    Message:{2}", source, line, message));
            return base.OnConsoleMessage(browser, message, source, line);
        }


        protected override void OnTitleChange(CefBrowser browser, string title)
        {
            _core.OnTitleChanged(title);
        }
        #endregion
    }
}
