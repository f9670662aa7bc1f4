/*
 * Chooses a resource handler for each request. URLs containing "/local/pos/boots/" or
 * "/local/office/boots/" go to BrowserResourceHandler. URLs whose path starts with "/local-cache"
 * go to LocalCacheResourceHandler. When the "mode" app setting contains "dns", every other request
 * goes through WebClientResourceHandler. The remaining overrides only defer to the base class.
 */
using System;
using System.Configuration;
using Xilium.CefGlue;
using G.DeskCore.Control;

namespace G.DeskCore.CEF
{
    public class BrowserRequestHandler : CefRequestHandler
    {
        readonly WebBrowser _core;
        private bool _useLocalRequest = false;
        public BrowserRequestHandler(WebBrowser core)
        {
            _core = core;
            // The setting is read once, at construction. A missing key leaves local requests off,
            // and a value such as "dns" turns them on.
            if (ConfigurationManager.AppSettings["mode"] != null && ConfigurationManager.AppSettings["mode"].IndexOf("dns") > -1)
            {
                _useLocalRequest = true;
            }
        }

        protected override CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            // The boots check comes first, so a boots URL is served from disk even in dns mode.
            if (request.Url.IndexOf("/local/pos/boots/") > -1 || request.Url.IndexOf("/local/office/boots/") > -1)
            {
                return new BrowserResourceHandler();
            }
            else if (request.Url.IndexOf("/local-cache") > -1 && (new Uri(request.Url)).AbsolutePath.IndexOf("/local-cache") == 0)
            {
                return new LocalCacheResourceHandler();
            }
            else if (_useLocalRequest)
            {
                return new WebClientResourceHandler();
            }

            return base.GetResourceHandler(browser, frame, request);
        }

        protected override bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect)
        {
            return base.OnBeforeBrowse(browser, frame, request, isRedirect);
        }

        protected override bool GetAuthCredentials(CefBrowser browser, CefFrame frame, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback)
        {


            return base.GetAuthCredentials(browser, frame, isProxy, host, port, realm, scheme, callback);
        }

        protected override bool OnBeforePluginLoad(CefBrowser browser, string url, string policyUrl, CefWebPluginInfo info)
        {
            return base.OnBeforePluginLoad(browser, url, policyUrl, info);
        }

        protected override void OnPluginCrashed(CefBrowser browser, string pluginPath)
        {
            base.OnPluginCrashed(browser, pluginPath);
        }

        protected override void OnProtocolExecution(CefBrowser browser, string url, out bool allowOSExecution)
        {
            base.OnProtocolExecution(browser, url, out allowOSExecution);
        }

        protected override void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status)
        {
            base.OnRenderProcessTerminated(browser, status);
        }
    }
}
