using Xilium.CefGlue;

namespace G.DeskCore.CEF.EventArgs
{
    /// <summary>
    /// Asked before a download starts: the handler sets DownloadPath or Cancel.
    /// </summary>
    public class DownloadEventArgs : System.EventArgs
    {
        /// <summary>
        /// The item's values are read once here. The args do not follow later changes to the
        /// download.
        /// </summary>
        public DownloadEventArgs(CefDownloadItem item, string suggestedName)
        {
            ID = item.Id;
            Url = item.Url;
            MimeType = item.MimeType;
            SuggestedName = suggestedName;
        }

        public uint ID { get; private set; }
        public string Url { get; private set; }
        public string MimeType { get; private set; }
        public string SuggestedName { get; private set; }
        /// <summary>
        /// DownloadPath, ShowDefaultSaveAsDialog and Cancel are the settable members. They carry
        /// the handler's answer back.
        /// </summary>
        public string DownloadPath { get; set; }
        public bool ShowDefaultSaveAsDialog { get; set; }
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// One progress step of a download; setting Cancel stops it.
    /// </summary>
    public class DownloadUpdateEventArgs : System.EventArgs
    {
        /// <summary>
        /// Values are read from the item when the args are built.
        /// </summary>
        public DownloadUpdateEventArgs(CefDownloadItem item)
        {
            ID = item.Id;
            Url = item.Url;
            FullPath = item.FullPath;
            ReceivedBytes = item.ReceivedBytes;
            TotalBytes = item.TotalBytes;
            // CEF reports -1 here when the total size is unknown.
            PercentComplete = item.PercentComplete;
            IsComplete = item.IsComplete;
            IsCanceled = item.IsCanceled;
        }

        public uint ID { get; private set; }
        public string Url { get; private set; }
        public string FullPath { get; private set; }
        public long ReceivedBytes { get; private set; }
        public long TotalBytes { get; private set; }
        public int PercentComplete { get; private set; }
        public bool IsComplete { get; private set; }
        public bool IsCanceled { get; private set; }
        public bool Cancel { get; set; }
    }
}
