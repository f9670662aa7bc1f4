/*
 * Wraps one CEF browser and turns the calls made on it into public events. Create starts the
 * browser with a BrowserClient that holds this object. The internal On methods store state
 * (CefBrowser, Title) and then raise the matching event. CefBrowser is set only after OnCreated,
 * and Close sets it back to null. Send2MainForm raises ProcessMessageReceived directly with a
 * message name and JSON arguments.
 */
using System;
using Xilium.CefGlue;
using G.DeskCore.CEF;
using G.DeskCore.CEF.EventArgs;
using Newtonsoft.Json.Linq;

namespace G.DeskCore.Control
{
    /// <summary>
    /// One CEF browser and the events its handlers raise; the handlers may call from CEF threads.
    /// </summary>
    public class WebBrowser
    {
        /// <summary>
        /// Null until OnCreated stores the browser, and null again after Close. AdsForm.Print
        /// dereferences it, so a caller needs Created to have fired first.
        /// </summary>
        public CefBrowser CefBrowser { get; private set; }
        public string Title { get; private set; }

        public event EventHandler Created;
        public event EventHandler TitleChanged;
        public event EventHandler<ProcessMessageEventArgs> ProcessMessageReceived;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<DownloadEventArgs> BeforeDownload;
        public event EventHandler<DownloadUpdateEventArgs> DownloadUpdate;
        public event EventHandler<BeforePopupEventArgs> BeforePopup;

        public void Create(CefWindowInfo windowInfo, string url)
        {
            // The created browser is not returned here; it reaches this object later through
            // OnCreated.
            CefBrowserHost.CreateBrowser(windowInfo, new BrowserClient(this), new CefBrowserSettings(), url);
        }

        public void Close()
        {
            if (CefBrowser != null)
            {
                // Passing true forces the close, so the page's unload handlers cannot keep the
                // browser open.
                CefBrowser.GetHost().CloseBrowser(true);
                // Clearing the reference makes a second Close do nothing.
                CefBrowser = null;
            }
        }

        public void Send2MainForm(string message, JObject args)
        {
            // Raised synchronously on the caller's thread, so subscribers such as AdsForm run
            // before this returns.
            ProcessMessageReceived?.Invoke(this, new ProcessMessageEventArgs(message, args));
        }

        internal void OnCreated(CefBrowser browser)
        {
            CefBrowser = browser;
            // The reference is stored before Created is raised, so handlers of the event can
            // already use CefBrowser.
            Created?.Invoke(this, System.EventArgs.Empty);
        }

        internal void OnTitleChanged(string title)
        {
            Title = title;
            // Title is updated first, so TitleChanged handlers read the new value.
            TitleChanged?.Invoke(this, System.EventArgs.Empty);
        }

        internal void OnLoadingStateChanged(bool isLoading, bool canGoBack, bool canGoForward)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(isLoading, canGoBack, canGoForward));
        }

        internal void OnBeforeDownload(DownloadEventArgs e)
        {
            BeforeDownload?.Invoke(this, e);
        }

        internal void OnDownloadUpdate(DownloadUpdateEventArgs e)
        {
            DownloadUpdate?.Invoke(this, e);
        }

        internal void OnBeforePopup(string targetUrl)
        {
            BeforePopup?.Invoke(this, new BeforePopupEventArgs(targetUrl));
        }
    }
}
