/*
 * Covers the given screen with a borderless window, kept out of the taskbar, that shows a browser
 * at the URL. Its mScreenSend messages are posted to the owner's ResolveScreenMessage on the
 * owner's thread, and closing the form closes the browser.
 */
using System.Windows.Forms;
using G.DeskCore.Control;

namespace G.DeskCore
{
    /// <summary>
    /// Fills one non-primary screen with a page; its "mScreenSend" messages go to the main window.
    /// </summary>
    public class SubMonitorForm : Form
    {
        private readonly CefWebBrowser _browser = new CefWebBrowser { Dock = DockStyle.Fill };

        public SubMonitorForm(ShellForm owner, Screen screen, string url)
        {
            FormBorderStyle = FormBorderStyle.None;
            // Manual placement lets the Bounds set below take effect.
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Bounds = screen.Bounds;
            _browser.StartUrl = url;
            _browser.WebBrowser.ProcessMessageReceived += (s, e) =>
            {
                if (e.Message == "mScreenSend")
                {
                    owner.BeginInvoke(new MethodInvoker(() => owner.ResolveScreenMessage(e.Args)));
                }
            };
            Controls.Add(_browser);
            FormClosing += (s, e) => _browser.WebBrowser.Close();
        }
    }
}
