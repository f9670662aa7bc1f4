// Stand-in for the CEF browser engine (Xilium.CefGlue, not on any registry here): the handler classes an
// application overrides, with CEF's defaults. The stand-in calls them where CEF does.
using System;
using System.IO;

namespace Xilium.CefGlue
{
    public abstract class CefApp
    {
        protected internal virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine) { }
        protected virtual void OnRegisterCustomSchemes(CefSchemeRegistrar registrar) { }
        protected virtual CefResourceBundleHandler GetResourceBundleHandler() { return null; }
        protected internal virtual CefBrowserProcessHandler GetBrowserProcessHandler() { return null; }
        protected internal virtual CefRenderProcessHandler GetRenderProcessHandler() { return null; }
    }

    public abstract class CefClient
    {
        protected internal virtual CefContextMenuHandler GetContextMenuHandler() { return null; }
        protected virtual CefDialogHandler GetDialogHandler() { return null; }
        protected internal virtual CefDisplayHandler GetDisplayHandler() { return null; }
        protected internal virtual CefDownloadHandler GetDownloadHandler() { return null; }
        protected virtual CefDragHandler GetDragHandler() { return null; }
        protected virtual CefFindHandler GetFindHandler() { return null; }
        protected internal virtual CefFocusHandler GetFocusHandler() { return null; }
        protected virtual CefGeolocationHandler GetGeolocationHandler() { return null; }
        protected virtual CefJSDialogHandler GetJSDialogHandler() { return null; }
        protected internal virtual CefKeyboardHandler GetKeyboardHandler() { return null; }
        protected internal virtual CefLifeSpanHandler GetLifeSpanHandler() { return null; }
        protected internal virtual CefLoadHandler GetLoadHandler() { return null; }
        protected virtual CefRenderHandler GetRenderHandler() { return null; }
        protected internal virtual CefRequestHandler GetRequestHandler() { return null; }
        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message) { return false; }
    }

    public abstract class CefRenderProcessHandler
    {
        protected internal virtual void OnWebKitInitialized() { }
        protected internal virtual void OnBrowserCreated(CefBrowser browser) { }
        protected internal virtual void OnBrowserDestroyed(CefBrowser browser) { }
        protected internal virtual bool OnBeforeNavigation(CefBrowser browser, CefFrame frame, CefRequest request, CefNavigationType navigation_type, bool isRedirect) { return false; }
        protected internal virtual void OnContextCreated(CefBrowser browser, CefFrame frame, CefV8Context context) { }
        protected internal virtual void OnContextReleased(CefBrowser browser, CefFrame frame, CefV8Context context) { }
        /// <summary>
        /// This is never called here: ExecuteJavaScript turns a thrown exception into a console
        /// line. CEF reports uncaught exceptions through this method when stack capture for them is
        /// enabled.
        /// </summary>
        protected virtual void OnUncaughtException(CefBrowser browser, CefFrame frame, CefV8Context context, CefV8Exception exception, CefV8StackTrace stackTrace) { }
        protected internal virtual void OnFocusedNodeChanged(CefBrowser browser, CefFrame frame, CefDomNode node) { }
        protected internal virtual bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message) { return false; }
    }

    public abstract class CefBrowserProcessHandler
    {
        protected internal virtual void OnContextInitialized() { }
        protected virtual void OnBeforeChildProcessLaunch(CefCommandLine commandLine) { }
        protected virtual void OnRenderProcessThreadCreated(CefListValue extraInfo) { }
    }

    public abstract class CefLifeSpanHandler
    {
        protected internal virtual bool OnBeforePopup(CefBrowser browser, CefFrame frame, string targetUrl, string targetFrameName, CefPopupFeatures popupFeatures, CefWindowInfo windowInfo, ref CefClient client, CefBrowserSettings settings, ref bool noJavascriptAccess) { return false; }
        protected internal virtual void OnAfterCreated(CefBrowser browser) { }
        protected internal virtual bool DoClose(CefBrowser browser) { return false; }
        protected internal virtual void OnBeforeClose(CefBrowser browser) { }
    }

    public abstract class CefLoadHandler
    {
        protected internal virtual void OnLoadingStateChange(CefBrowser browser, bool isLoading, bool canGoBack, bool canGoForward) { }
        protected internal virtual void OnLoadStart(CefBrowser browser, CefFrame frame) { }
        protected internal virtual void OnLoadEnd(CefBrowser browser, CefFrame frame, int httpStatusCode) { }
        protected internal virtual void OnLoadError(CefBrowser browser, CefFrame frame, CefErrorCode errorCode, string errorText, string failedUrl) { }
    }

    public abstract class CefRequestHandler
    {
        protected internal virtual bool OnBeforeBrowse(CefBrowser browser, CefFrame frame, CefRequest request, bool isRedirect) { return false; }
        protected internal virtual CefResourceHandler GetResourceHandler(CefBrowser browser, CefFrame frame, CefRequest request) { return null; }
        /// <summary>
        /// Navigate and Fetch never ask for credentials, so an authentication challenge just loads
        /// the page the server sends back. In CEF this method is asked, and false cancels the
        /// request.
        /// </summary>
        protected virtual bool GetAuthCredentials(CefBrowser browser, CefFrame frame, bool isProxy, string host, int port, string realm, string scheme, CefAuthCallback callback) { return false; }
        protected virtual bool OnBeforePluginLoad(CefBrowser browser, string url, string policyUrl, CefWebPluginInfo info) { return false; }
        protected virtual void OnPluginCrashed(CefBrowser browser, string pluginPath) { }

        protected virtual void OnProtocolExecution(CefBrowser browser, string url, out bool allowOSExecution)
        {
            allowOSExecution = false;
        }

        protected virtual void OnRenderProcessTerminated(CefBrowser browser, CefTerminationStatus status) { }
    }

    public abstract class CefResourceHandler
    {
        protected internal abstract bool ProcessRequest(CefRequest request, CefCallback callback);
        protected internal abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);
        protected internal abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);
        protected virtual bool CanGetCookie(CefCookie cookie) { return true; }
        protected virtual bool CanSetCookie(CefCookie cookie) { return true; }
        protected internal abstract void Cancel();
    }

    public abstract class CefDisplayHandler
    {
        protected internal virtual void OnTitleChange(CefBrowser browser, string title) { }
        protected internal virtual bool OnConsoleMessage(CefBrowser browser, string message, string source, int line) { return false; }
    }

    public abstract class CefKeyboardHandler
    {
        protected internal virtual bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr os_event, out bool isKeyboardShortcut)
        {
            isKeyboardShortcut = false;
            return false;
        }

        protected internal virtual bool OnKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr osEvent) { return false; }
    }

    public abstract class CefFocusHandler
    {
        protected virtual void OnTakeFocus(CefBrowser browser, bool next) { }
        /// <summary>
        /// SetFocus here calls only OnGotFocus, so focus can never be refused. In CEF, a true from
        /// OnSetFocus cancels the focus change.
        /// </summary>
        protected virtual bool OnSetFocus(CefBrowser browser, CefFocusSource source) { return false; }
        protected internal virtual void OnGotFocus(CefBrowser browser) { }
    }

    public abstract class CefDownloadHandler
    {
        protected internal abstract void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback);
        protected internal virtual void OnDownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback) { }
    }

    public abstract class CefContextMenuHandler
    {
        protected internal virtual void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model) { }
        protected internal virtual bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags) { return false; }
    }

    public abstract class CefDomVisitor
    {
        protected abstract void Visit(CefDomDocument document);
    }

    public abstract class CefStringVisitor
    {
        protected internal abstract void Visit(string value);
    }

    public abstract class CefTask
    {
        protected internal abstract void Execute();
    }

    // Handlers the application only passes to their defaults; this stand-in never asks for them.
    public abstract class CefResourceBundleHandler { }
    public abstract class CefDialogHandler { }
    public abstract class CefDragHandler { }
    public abstract class CefFindHandler { }
    public abstract class CefGeolocationHandler { }
    public abstract class CefJSDialogHandler { }
    /// <summary>
    /// This handler has no members here. In CEF, a windowless browser uses it to get its view size
    /// and to hand over painted frames.
    /// </summary>
    public abstract class CefRenderHandler { }
}
