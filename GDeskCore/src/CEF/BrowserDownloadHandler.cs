/*
 * Lets the control decide each download. Before the download starts, the control may cancel it or
 * choose the save path and whether the save dialog appears. On each progress update, it may cancel
 * the transfer.
 */
using Xilium.CefGlue;
using G.DeskCore.CEF.EventArgs;

namespace G.DeskCore.CEF
{
    public class BrowserDownloadHandler : CefDownloadHandler
    {
        private readonly Control.WebBrowser _core;

        public BrowserDownloadHandler(Control.WebBrowser core)
        {
            this._core = core;
        }

        protected override void OnBeforeDownload(CefBrowser browser, CefDownloadItem downloadItem, string suggestedName, CefBeforeDownloadCallback callback)
        {
            DownloadEventArgs dea = new DownloadEventArgs(downloadItem, suggestedName);

            _core.OnBeforeDownload(dea);

            if (!dea.Cancel)
                callback.Continue(string.IsNullOrEmpty(dea.DownloadPath) ? suggestedName : dea.DownloadPath, dea.ShowDefaultSaveAsDialog);
        }

        protected override void OnDownloadUpdated(CefBrowser browser, CefDownloadItem downloadItem, CefDownloadItemCallback callback)
        {
            DownloadUpdateEventArgs dea = new DownloadUpdateEventArgs(downloadItem);

            _core.OnDownloadUpdate(dea);

            // If the control sets Cancel on any update, the running download stops.
            if (dea.Cancel)
                callback.Cancel();
        }
    }
}
