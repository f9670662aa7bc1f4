/*
 * Hosts a CEF browser inside a WinForms window that serves as the terminal's main shell, with a
 * splash panel covering it while the first page loads. The constructor lays out the controls,
 * picks the title, writes the on-screen keyboard's position to its ini file, chooses a start URL
 * from the terminal type and the setup flags, and starts a timer that hides the splash. Page
 * commands arrive either from the browser or as WM_COPYDATA window messages, and both go to
 * WebBrowser_ProcessMessageReceived, which runs each command on the UI thread and may save the
 * full-screen and setup flags through SetupXml. The window only really closes after an "exit"
 * command, and the system close command is passed to the page as "OnExitApp" instead. Downloads
 * are tracked by their CEF download ID, from the save dialog, through progress updates, to the
 * closing of their progress form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCore.Common;
using G.DeskCore.Control;
using G.DeskCore.CEF.EventArgs;
using G.DeskCommon;
using G.HttpServer;
using System.Configuration;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace G.DeskCore
{
    public class ShellForm : Form
    {
        #region fields

        public static Form BrowserHost;

        /// <summary>
        /// Set in WebBrowser_Created once the CEF browser exists, and used there to send the
        /// terminal type to the renderer.
        /// </summary>
        private CefBrowser browser = null;
        public CefWebBrowser cefWebBrowser;
        private string _title = string.Empty;
        /// <summary>
        /// Only the "exit" command sets this, and ShellForm_FormClosing cancels every close while
        /// it is false.
        /// </summary>
        private bool _isRealClose = false;
        /// <summary>
        /// Keyed by CEF download ID: entries are added in WebBrowser_BeforeDownload and removed
        /// when their form closes, so at most one progress form exists per download.
        /// </summary>
        Dictionary<uint, DownloadForm> _dlFormList = new Dictionary<uint, DownloadForm>();
        private Timer _splashTimer;

        IAppTerminalResource appResource = null;

        /// <summary>
        /// Stays null until the first "mScreenShow" on a machine with more than one screen, and is
        /// replaced by a new list on each later one.
        /// </summary>
        List<SubMonitorForm> smFormList = null;

        private IContainer components = null;
        private PictureBox pbStartup;
        private Panel pnStartup;
        
        #endregion

        
        #region constructor
        public ShellForm()
        {
            // Runs first so that pbStartup and pnStartup exist before LoadBrowser may hide them.
            InitializeComponent();

            // Replaces the Font scaling mode set in InitializeComponent.
            this.AutoScaleMode = AutoScaleMode.Dpi;
            cefWebBrowser = new CefWebBrowser();
            cefWebBrowser.Dock = DockStyle.Fill;
            this.Name = "cefwebBrowser";
            // WinForms puts later-added controls behind earlier ones, so the browser sits under
            // pnStartup, and the splash covers it until the panel is hidden.
            this.Controls.Add(cefWebBrowser);

            appResource = AppTerminalLang.GetDisplayResource();

            // Only stores the title in _title, and ShellForm_Load applies it to the window.
            SetTitle(appResource.mPos,appResource.mOffice,appResource.mClerk,appResource.mTest);

            SetFreeVirtualKeyboardPosition();

            LoadBrowser();
            _splashTimer = new Timer();
            // 6 × 1000 = 6000 ms: hides the splash even if the page never sends "splashHide".
            _splashTimer.Interval = 6 * 1000;
            _splashTimer.Tick += new System.EventHandler(_splashTimer_Tick);
            _splashTimer.Start();
        }
        /// <summary>
        /// Stops the timer, so it fires only once, and hiding an already hidden splash does no
        /// harm.
        /// </summary>
        private void _splashTimer_Tick(object sender, EventArgs e)
        {
            pbStartup.Visible = false;
            pnStartup.Visible = false;
            _splashTimer.Stop();
        }
        private void LoadBrowser()
        {
            var url = "about:blank";
            // A Test terminal reads its page from app settings. The AppSettings indexer returns
            // null for a missing key, so a missing key makes ToString throw here.
            if (AppTerminal.CurrentType == AppTerminalType.Test)
            {
                if (ConfigurationManager.AppSettings["isOnline"].ToString() == "true")
                {
                    url = ConfigurationManager.AppSettings["onlinePage"].ToString();
                }
                else
                {
                    // Builds a URL-style path from the working directory, e.g. C:\My App becomes
                    // C:/My%20App, which then replaces {path} in the offline page setting.
                    string exePath = System.IO.Directory.GetCurrentDirectory().Replace("\\", "/").Replace(" ","%20");
                    url = ConfigurationManager.AppSettings["offlinePage"].ToString().Replace("{path}",exePath);
                }
               
                // No boot page runs for a Test terminal, so the splash is hidden at once.
                pbStartup.Visible = false;
                pnStartup.Visible = false;
            }
            else
            {
                // Other terminals show the boot page only while their own setup flag is exactly
                // "0" and the terminal is local. Any other value, or a terminal type with no
                // branch here, goes to AppTerminal.StartUrl.
                SetupXml xml = new SetupXml();
                SetupModel model = xml.Read();
                if (AppTerminal.CurrentType == AppTerminalType.Pos && model.IsPosSetup == "0" && AppTerminal.IsLocal)
                {
                    url = AppTerminal.RootUrl + "/boots/boots.html";
                }
                else if (AppTerminal.CurrentType == AppTerminalType.Office && model.IsOfficeStup == "0" && AppTerminal.IsLocal)
                {
                    url = AppTerminal.RootUrl + "/boots/boots.html";
                }
                else if (AppTerminal.CurrentType == AppTerminalType.Clerk && model.IsClerkSetup == "0" && AppTerminal.IsLocal)
                {
                    url = AppTerminal.RootUrl + "/boots/boots.html";
                }
                else
                {
                    url = AppTerminal.StartUrl;
                }
            }
            
            // The handlers are attached here, inside the constructor, so they are in place before
            // the form is shown.
            cefWebBrowser.StartUrl = url;
            cefWebBrowser.WebBrowser.Created += new EventHandler(WebBrowser_Created);
            cefWebBrowser.WebBrowser.ProcessMessageReceived += new EventHandler<ProcessMessageEventArgs>(WebBrowser_ProcessMessageReceived);
            cefWebBrowser.WebBrowser.LoadingStateChanged += new EventHandler<LoadingStateChangedEventArgs>(WebBrowser_LoadingStateChanged);
            cefWebBrowser.WebBrowser.BeforeDownload += new EventHandler<DownloadEventArgs>(WebBrowser_BeforeDownload);
            cefWebBrowser.WebBrowser.DownloadUpdate += new EventHandler<DownloadUpdateEventArgs>(WebBrowser_DownloadUpdate);
            cefWebBrowser.WebBrowser.BeforePopup += new EventHandler<BeforePopupEventArgs>(WebBrowser_BeforePopup);
        }

        private void WebBrowser_BeforePopup(object sender, BeforePopupEventArgs e)
        {
            // Opens the popup's target URL in a separate StandExplorerForm, created on the UI
            // thread and kept in that class's static FormList.
            this.BeginInvoke(new MethodInvoker(() =>
            {
               StandExplorerForm frm = new StandExplorerForm(e.TargetUrl);
               frm.Show();
               StandExplorerForm.FormList.Add(frm);
            }));
        }

     
        void WebBrowser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }
        #endregion

        #region event
        protected override void DefWndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // WM_COPYDATA from another process is handled like a browser command.
                case (int)Win32.WM.WM_COPYDATA:
                    RecvMessage(ref m);
                    break;
                case (int)Win32.WM.WM_SYSCOMMAND:

                    // The close command from the title bar or system menu does not reach the base
                    // handler. The page gets "OnExitApp" and can reply with "exit" to really close
                    // the window.
                    if ((int)m.WParam == Win32.Win32API.SC_CLOSE)
                    {
                        CefProcessMessage message = CefProcessMessage.Create("OnExitApp");
                        cefWebBrowser.WebBrowser.CefBrowser.SendProcessMessage(CefProcessId.Renderer, message);
                    }
                    else
                        base.DefWndProc(ref m);
                    break;
                default:
                    base.DefWndProc(ref m);
                    break;
            }
        }
        private void RecvMessage(ref System.Windows.Forms.Message m)
        {
            // The copied data becomes the command name and the arguments are null, so only
            // commands that read no arguments can be sent this way.
            COPYDATASTRUCT cds = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
            WebBrowser_ProcessMessageReceived(this, new ProcessMessageEventArgs(cds.lpData, null));
        }
        private void WebBrowser_ProcessMessageReceived(object sender, ProcessMessageEventArgs e)
        {
            // Commands are matched by their exact string and unknown ones are ignored. Each runs
            // through BeginInvoke because these events can come from threads other than the UI
            // thread.
            if (e.Message == "exit")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    // Must be set before Close, or ShellForm_FormClosing would cancel the close.
                    _isRealClose = true;
                    this.Close();
                }));
            }
            else if (e.Message == "fullScreen")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    // Going back to Normal first makes the Maximized set that follows take effect
                    // again with no border, because setting Maximized on a window that is already
                    // maximized changes nothing.
                    WindowState = FormWindowState.Normal;
                    FormBorderStyle = FormBorderStyle.None;
                    WindowState = FormWindowState.Maximized;

                    SetupXml xml = new SetupXml();
                    SetupModel model = xml.Read();
                    // Saved as "1" so that WebBrowser_Created restores full screen on the next
                    // start.
                    model.IsFullScreen = "1";
                    xml.Write(model);
                }));
            }
            else if (e.Message == "maxScreen")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    TopMost = false;
                    FormBorderStyle = FormBorderStyle.Sizable;
                    WindowState = FormWindowState.Maximized;
                    MinimizeBox = true;
                    MaximizeBox = true;
                    Activate();

                    SetupXml xml = new SetupXml();
                    SetupModel model = xml.Read();
                    // Saved as "0", which WebBrowser_Created turns back into this sizable
                    // maximized mode.
                    model.IsFullScreen = "0";
                    xml.Write(model);
                }));
            }
            else if (e.Message == "setAppInstalled")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    // The version string replaces the "0" flag, and LoadBrowser treats any value
                    // other than "0" as set up. A Test terminal changes no flag, but the file
                    // is still rewritten.
                    string ver = e.Args.GetValue("version").Value<string>();
                    SetupXml xml = new SetupXml();
                    SetupModel model = xml.Read();

                    if (AppTerminal.CurrentType == AppTerminalType.Pos)
                    {
                        model.IsPosSetup = ver;
                    }
                    else if (AppTerminal.CurrentType == AppTerminalType.Office)
                    {
                        model.IsOfficeStup = ver;
                    }
                    else if (AppTerminal.CurrentType == AppTerminalType.Clerk)
                    {
                        model.IsClerkSetup = ver;
                    }
                    xml.Write(model);
                }));
            }
            else if (e.Message == "splashHide")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    pbStartup.Visible = false;
                    pnStartup.Visible = false;
                }));
            }
            else if (e.Message == "BrowserSetFocus")
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    this.BringToFront();
                    // CefBrowser may not exist yet if this arrives before the browser is created,
                    // so focus is given only when it does.
                    if (cefWebBrowser != null && cefWebBrowser.WebBrowser.CefBrowser != null)
                    {
                        cefWebBrowser.WebBrowser.CefBrowser.GetHost().SetFocus(true);
                    }
                }));

            }
            else if (e.Message == "mScreenShow")
            {
                // The arguments are taken before BeginInvoke so the deferred code does not depend
                // on e later.
                var args = e.Args;
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    // On a single screen nothing happens, and any sub-monitor forms already open
                    // stay open. Otherwise the old forms are closed and each screen that is not
                    // the primary one gets a new form showing the same url.
                    if (Screen.AllScreens.Length > 1)
                    {
                        CloseSubMonitorForm();
                        smFormList = new List<SubMonitorForm>();
                        foreach (var s in Screen.AllScreens)
                        {
                            if (!s.Primary)
                            {
                                var url = args.GetValue("url").Value<string>();
                                SubMonitorForm frm = new SubMonitorForm(this, s, url);
                                frm.Show();
                                smFormList.Add(frm);
                            }
                        }
                    }
                }));
            }
        }
        private void WebBrowser_Created(object sender, EventArgs e)
        {
            browser = (sender as G.DeskCore.Control.WebBrowser).CefBrowser;

            CefProcessMessage message = CefProcessMessage.Create("AT");
            // Tells the renderer the terminal type as an integer in argument 0 of the "AT"
            // message.
            message.Arguments.SetInt(0, Convert.ToInt32(AppTerminal.CurrentType));
            browser.SendProcessMessage(CefProcessId.Renderer, message);

            // Applies the saved window mode through the same command path. A value other than "1"
            // or "0" leaves the window as it is.
            if (new SetupXml().Read().IsFullScreen == "1")
            {
                WebBrowser_ProcessMessageReceived(this, new ProcessMessageEventArgs("fullScreen", null));
            }
            else if (new SetupXml().Read().IsFullScreen == "0")
            {
                WebBrowser_ProcessMessageReceived(this, new ProcessMessageEventArgs("maxScreen", null));
            }
        }
        private void ShellForm_Load(object sender, EventArgs e)
        {

            // _title was filled by SetTitle in the constructor.
            this.Text = this._title;
            try
            {
                // A missing icon or image file throws, and the empty catch lets loading go on with
                // the defaults. A Test terminal gets no branch and keeps the default icon and
                // splash.
                if (AppTerminal.CurrentType == AppTerminalType.Pos)
                {
                    this.Icon = new Icon("pos_logo.ico");
                    this.pbStartup.Image = Image.FromFile(Application.StartupPath + "\\Image\\menpuji-pos-150.png");
                    this.pnStartup.BackColor = Color.FromArgb(24, 126, 173);
                }
                else if (AppTerminal.CurrentType == AppTerminalType.Office)
                {
                    this.Icon = new Icon("office_logo.ico");
                    this.pbStartup.Image = Image.FromFile(Application.StartupPath + "\\Image\\menpuji-office-150.png");
                    this.pnStartup.BackColor = Color.FromArgb(47, 79, 79);
                }
                else if (AppTerminal.CurrentType == AppTerminalType.Clerk)
                {
                    this.Icon = new Icon("clerk_logo.ico");
                    this.pbStartup.Image = Image.FromFile(Application.StartupPath + "\\Image\\menpuji-clerk-150.png");
                    this.pnStartup.BackColor = Color.FromArgb(47, 79, 79);
                }
            }
            catch { }


            // Setting TopMost on and off again brings the window to the front without leaving it
            // always on top.
            TopMost = true;
            Activate();
            TopMost = false;
        }
        private void CloseSubMonitorForm()
        {
            if (smFormList != null)
            {
                // Closes the forms but leaves them in the list, and mScreenShow replaces the list
                // right after calling this.
                foreach (var frm in smFormList)
                {
                    if (frm != null)
                    {
                        frm.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Only one of the four titles is used. A terminal type with no branch here leaves _title
        /// empty.
        /// </summary>
        private void SetTitle(string posTitle,string officeTitle,string clerkTitle ,string otherTitle)
        {
            if (AppTerminal.CurrentType == AppTerminalType.Pos)
            {
                this._title = posTitle;
            }
            else if (AppTerminal.CurrentType == AppTerminalType.Office)
            {
                this._title = officeTitle;
            }
            else if (AppTerminal.CurrentType == AppTerminalType.Clerk)
            {
                this._title = clerkTitle;
            }
            else if (AppTerminal.CurrentType == AppTerminalType.Test)
            {
                this._title = otherTitle;
            }
            
        }

        private void ShellForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!_isRealClose)
            {
                // Any close not started by the "exit" command is refused, including Close calls
                // made from code.
                e.Cancel = true;
            }
            else
            {
                // Loops over a copy because each form's closing calls dlForm_FormClosing, which
                // removes it from _dlFormList. Each form is closed through its own BeginInvoke.
                foreach (DownloadForm frm in new List<DownloadForm>(_dlFormList.Values))
                {
                    if (frm != null)
                    {
                        frm.BeginInvoke(new MethodInvoker(() =>
                        {
                            frm.Close();
                        }));
                    }
                }
                // The browser is closed and disposed before the sub-monitor forms, and only on a
                // real close.
                cefWebBrowser.WebBrowser.Close();
                cefWebBrowser.Dispose();

                CloseSubMonitorForm();
            }
        }
        #endregion

        #region private
        private void SetLocationCenter()
        {
            var w768 = 768;
            var w992 = 992;
            var w1200 = 1200;

            // Every branch gives the same 100×100 size. Widths of exactly 1200, 992 or 768 fall to
            // the last branch.
            if (this.ClientSize.Width > w1200)
            {
                this.pbStartup.Size = new Size(100, 100);
            }
            else if (this.ClientSize.Width < w1200 && this.ClientSize.Width > w992)
            {
                this.pbStartup.Size = new Size(100, 100);
            }
            else if (this.ClientSize.Width < w992 && this.ClientSize.Width > w768)
            {
                this.pbStartup.Size = new Size(100, 100);
            }
            else
            {
                this.pbStartup.Size = new Size(100, 100);
            }

            // Centres the image: in a 610×364 client area, Left = (610 − 100) / 2 = 255 and Top =
            // (364 − 100 − 5) / 2 = 129 with integer division.
            this.pbStartup.Left = (this.ClientSize.Width - this.pbStartup.Width) / 2;
            this.pbStartup.Top = (this.ClientSize.Height - this.pbStartup.Height - 5) / 2;
        }

        private void ShellForm_Resize(object sender, EventArgs e)
        {
            SetLocationCenter();
        }

        private void SetFreeVirtualKeyboardPosition()
        {
            // Does nothing unless both the keyboard program and its ini file exist in the working
            // directory.
            if (!File.Exists("FreeVK.exe") || !File.Exists("FreeVK.ini"))
                return;

            int vkForceWidth = 1200;
            int vkWidth = 1366;
            int vkLeft = 0;
            int vkHeight = 360;
            int vkTop = 406;

            var rect = Screen.GetBounds(this);

            // The keyboard is docked to the bottom of the screen and is 360 high. On a 1024×768
            // screen it spans the full width at top 408. On a 1366×768 screen it is 1200 wide at
            // left (1366 − 1200) / 2 = 83.
            if (rect.Width < vkForceWidth)
            {
                vkLeft = 0;
                vkWidth = rect.Width;
                vkHeight = 360;
                vkTop = rect.Height - vkHeight;
            }
            else
            {
                vkWidth = vkForceWidth;
                vkLeft = (rect.Width - vkForceWidth) / 2;
                vkHeight = 360;
                vkTop = rect.Height - vkHeight;
            }

            // Uses the same working directory that File.Exists checked above.
            string iniFile = System.Environment.CurrentDirectory + "\\FreeVK.ini";
            INIFile.WriteIniKeys("Main", "TMainFormLeft", vkLeft.ToString(), iniFile);
            INIFile.WriteIniKeys("Main", "TMainFormTop", vkTop.ToString(), iniFile);
            INIFile.WriteIniKeys("Main", "TMainFormHeight", vkHeight.ToString(), iniFile);
            INIFile.WriteIniKeys("Main", "TMainFormWidth", vkWidth.ToString(), iniFile);
        }
        #endregion

        //  transfer message
        public void ResolveScreenMessage(JObject value)
        {
            // The message needs a "name" and a "data" member, and "data" is parsed again from its
            // JSON text into a JObject. Names other than the two cases below are ignored.
            var msgName = value.GetValue("name").Value<string>();
            var msgData = JsonConvert.DeserializeObject(value.GetValue("data").ToString()) as JObject;

            switch (msgName)
            {
                case "jumpPage":
                    // Stops any load still in progress before going to the requested URL.
                    cefWebBrowser.WebBrowser.CefBrowser.StopLoad();
                    cefWebBrowser.WebBrowser.CefBrowser.GetMainFrame().LoadUrl(msgData.GetValue("url").Value<string>());
                    break;
                case "message":
                    // The raw JSON text of "data" is passed to the page as "OnScreenMessage", not
                    // the parsed object.
                    MessageProgress.SendBrowser(cefWebBrowser.WebBrowser.CefBrowser, "OnScreenMessage", value.GetValue("data").ToString());
                    break;

            }
        }

        void WebBrowser_BeforeDownload(object sender, DownloadEventArgs e)
        {
            SaveFileDialog save = new SaveFileDialog();
            save.RestoreDirectory = true;
            save.AddExtension = true;
            // The filter is built from the MIME type's main part and the suggested file's
            // extension, e.g. "application/pdf" with "a.pdf" gives "application|*.pdf|all
            // files|*.*". A MIME type with no "/" makes Substring throw.
            save.Filter = e.MimeType.Substring(0, e.MimeType.IndexOf("/")) + "|*" + Path.GetExtension(e.SuggestedName) + "|all files|*.*";
            save.FilterIndex = 0;
            save.FileName = e.SuggestedName;
            if (save.ShowDialog() == DialogResult.OK)
            {
                e.DownloadPath = save.FileName;
                // A download ID that already has a form gets its new path but no second form.
                if (!_dlFormList.ContainsKey(e.ID))
                {
                    DownloadForm frm = new DownloadForm(appResource, e.ID, e.DownloadPath, Path.GetFileName(save.FileName), this.Icon);
                    frm.TopMost = true;

                    frm.FormClosing += new FormClosingEventHandler(dlForm_FormClosing);
                    _dlFormList.Add(e.ID, frm);
                    frm.Show();
                }
            }
            else
            { e.Cancel = true; }
        }

        void dlForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            DownloadForm dlFrm = sender as DownloadForm;
            // Removes the form by its download ID, so later updates for that download are ignored.
            if (_dlFormList.ContainsKey(dlFrm.ID))
            {
                _dlFormList.Remove(dlFrm.ID);
            }
        }

        void WebBrowser_DownloadUpdate(object sender, DownloadUpdateEventArgs e)
        {
            // Updates for downloads that have no form, such as cancelled or closed ones, are
            // dropped.
            if (_dlFormList.ContainsKey(e.ID))
            {
                _dlFormList[e.ID].UpdateInfo(ref e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout code: a white panel fills the window and holds a 100×100 stretched image. It also
        /// wires Load, Resize and FormClosing, so SetLocationCenter runs on every resize.
        /// </summary>
        private void InitializeComponent()
        {
            this.pbStartup = new System.Windows.Forms.PictureBox();
            this.pnStartup = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.pbStartup)).BeginInit();
            this.pnStartup.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbStartup
            // 
            this.pbStartup.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.pbStartup.BackColor = System.Drawing.Color.Transparent;
            this.pbStartup.Location = new System.Drawing.Point(260, 113);
            this.pbStartup.Name = "pbStartup";
            this.pbStartup.Size = new System.Drawing.Size(100, 100);
            this.pbStartup.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pbStartup.TabIndex = 0;
            this.pbStartup.TabStop = false;
            // 
            // pnStartup
            // 
            this.pnStartup.BackColor = System.Drawing.Color.White;
            this.pnStartup.Controls.Add(this.pbStartup);
            this.pnStartup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnStartup.Location = new System.Drawing.Point(0, 0);
            this.pnStartup.Name = "pnStartup";
            this.pnStartup.Size = new System.Drawing.Size(610, 364);
            this.pnStartup.TabIndex = 1;
            // 
            // ShellForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(610, 364);
            this.Controls.Add(this.pnStartup);
            this.Name = "ShellForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ShellForm_FormClosing);
            this.Load += new System.EventHandler(this.ShellForm_Load);
            this.Resize += new System.EventHandler(this.ShellForm_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pbStartup)).EndInit();
            this.pnStartup.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
