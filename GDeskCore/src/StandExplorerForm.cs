/*
 * Opens a 1024x700 window with a browser at the given URL, titled by the URL until the page
 * reports its own title; closing it closes the browser and removes the form from the static
 * FormList.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using G.DeskCore.Control;

namespace G.DeskCore
{
    /// <summary>
    /// A plain window for a popup's URL; open ones are kept in FormList.
    /// </summary>
    public class StandExplorerForm : Form
    {
        public static List<StandExplorerForm> FormList = new List<StandExplorerForm>();

        private readonly CefWebBrowser _browser = new CefWebBrowser { Dock = DockStyle.Fill };

        public StandExplorerForm(string url)
        {
            ClientSize = new System.Drawing.Size(1024, 700);
            Text = url;
            _browser.StartUrl = url;
            // The title is set through BeginInvoke so that Text changes on the form's own thread.
            _browser.WebBrowser.TitleChanged += (s, e) => BeginInvoke(new MethodInvoker(() => Text = _browser.WebBrowser.Title));
            Controls.Add(_browser);
            FormClosed += (s, e) =>
            {
                _browser.WebBrowser.Close();
                FormList.Remove(this);
            };
        }
    }
}
