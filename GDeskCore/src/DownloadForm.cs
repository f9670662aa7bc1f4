/*
 * Shows one download's file name, local path and progress in a small fixed dialog. Whoever
 * receives the download updates calls UpdateInfo for each update. UpdateInfo writes the cancel
 * request back into the event args, then posts a progress change and, at the end of the download,
 * a close to the form's thread. ID links the form to its download.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using G.DeskCore.CEF.EventArgs;

namespace G.DeskCore
{
    /// <summary>
    /// Progress of one download; its cancel button stops the download at the next update.
    /// </summary>
    public class DownloadForm : Form
    {
        private readonly ProgressBar _progress = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label _path = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 36 };
        /// <summary>
        /// Set only to true, by the button on the UI thread, and read by UpdateInfo on the caller's
        /// thread.
        /// </summary>
        private bool _cancel = false;

        public uint ID { get; private set; }

        public DownloadForm(IAppTerminalResource res, uint id, string path, string fileName, Icon icon)
        {
            ID = id;
            Text = res.dlForm_title + " - " + fileName;
            if (icon != null)
            {
                Icon = icon;
            }
            ClientSize = new Size(420, 90);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            _path.Text = res.dlForm_local_path + path;
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom };
            // The click only records the request; nothing stops until the next UpdateInfo copies
            // it into e.Cancel.
            cancel.Click += (s, e) => _cancel = true;
            Controls.Add(cancel);
            Controls.Add(_progress);
            Controls.Add(_path);
        }

        /// <summary>
        /// Called for each update of this download; a finished or cancelled download closes the form.
        /// </summary>
        public void UpdateInfo(ref DownloadUpdateEventArgs e)
        {
            // e is passed by ref, so the caller sees Cancel after this returns.
            e.Cancel = _cancel;
            // ProgressBar.Value throws outside its default 0 to 100 range. For example, -1 becomes
            // 0 and 120 becomes 100.
            var percent = Math.Max(0, Math.Min(100, e.PercentComplete));
            // Both values are taken out of e here because a ref parameter cannot be used inside
            // the lambda below.
            var done = _cancel || e.IsComplete || e.IsCanceled;
            BeginInvoke(new MethodInvoker(() =>
            {
                _progress.Value = percent;
                if (done)
                {
                    Close();
                }
            }));
        }
    }
}
