/*
 * Reports each newly created browser to the control and replaces popups. The target URL goes to
 * the control, and CEF's own popup window is suppressed.
 */
using Xilium.CefGlue;

namespace G.DeskCore.CEF
{
    public class BrowserLifeSpanHandler : CefLifeSpanHandler
    {
        private readonly Control.WebBrowser _core;

        public BrowserLifeSpanHandler(Control.WebBrowser core)
        {
            this._core = core;
        }

        protected override void OnAfterCreated(CefBrowser browser)
        {
            base.OnAfterCreated(browser);
            // The control receives the browser only after the base handler has run.
            _core.OnCreated(browser);
        }

        protected override bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess)
        {
            this._core.OnBeforePopup(targetUrl);
            // Returning true cancels CEF's popup window for every target URL.
            return true;
        }
    }
}
