/*
 * Watches page loading. It reports loading state and back/forward availability to the control and
 * hides the splash screen once a boot page finishes loading; load start and load errors fall back
 * to CEF.
 */
using System;
using Xilium.CefGlue;
using System.Windows.Forms;


namespace G.DeskCore.CEF
{
    public class BrowserLoadHandler : CefLoadHandler
    {
        private readonly Control.WebBrowser _core;

        public BrowserLoadHandler(Control.WebBrowser core)
        {
            _core = core;
        }

        protected override void OnLoadStart(CefBrowser browser, CefFrame frame)
        {
            base.OnLoadStart(browser, frame);
        }

        protected override void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode)
        {
            // Substring check on the frame URL that runs for every frame. Any frame whose URL
            // contains either boot path sends "splashHide", so it can be sent more than once.
            if (frame.Url.IndexOf("/local/pos/boots/") > -1 || frame.Url.IndexOf("/local/office/boots/") > -1 )
            {
                _core.Send2MainForm("splashHide", null);
            }
            base.OnLoadEnd(browser, frame, httpStatusCode);
        }

        protected override void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward)
        {
            // The control is updated before the base handler runs.
            _core.OnLoadingStateChanged(isLoading, canGoBack, canGoForward);
            base.OnLoadingStateChange(browser, isLoading, canGoBack, canGoForward);
        }

        protected override void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl)
        {
            base.OnLoadError(browser, frame, errorCode, errorText, failedUrl);
        }
    }
}
