/*
 * Whenever the browser gains focus, notifies the main form with the "BrowserSetFocus" command. The
 * other two focus callbacks simply defer to CEF's defaults.
 */
using Xilium.CefGlue;

namespace G.DeskCore.CEF
{
    public class BrowserFocusHandler : CefFocusHandler
    {
        private G.DeskCore.Control.WebBrowser _core;

        public BrowserFocusHandler(G.DeskCore.Control.WebBrowser core)
        {
            _core = core;
        }

        protected override void OnGotFocus(CefBrowser browser)
        {
            // Sent with no parameters, before the base handler runs.
            _core.Send2MainForm("BrowserSetFocus", null);
            base.OnGotFocus(browser);
        }

        protected override bool OnSetFocus(CefBrowser browser, CefFocusSource source)
        {
            return base.OnSetFocus(browser, source);
        }

        protected override void OnTakeFocus(CefBrowser browser, bool next)
        {
            base.OnTakeFocus(browser, next);
        }
    }
}
