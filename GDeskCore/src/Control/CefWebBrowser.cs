using System;
using Xilium.CefGlue;

namespace G.DeskCore.Control
{
    /// <summary>
    /// Hosts one browser as a child of this control; it is created with StartUrl once the handle exists.
    /// </summary>
    public class CefWebBrowser : System.Windows.Forms.Control
    {
        public CefWebBrowser()
        {
            WebBrowser = new WebBrowser();
        }

        public string StartUrl { get; set; }

        public WebBrowser WebBrowser { get; private set; }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            var windowInfo = CefWindowInfo.Create();
            windowInfo.SetAsChild(Handle, new CefRectangle { X = 0, Y = 0, Width = Width, Height = Height });
            WebBrowser.Create(windowInfo, StartUrl);
        }
    }
}
