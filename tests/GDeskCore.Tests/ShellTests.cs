/*
 * Tests the main window and the browser plumbing around it: how the start page follows from the
 * terminal type and setup flags, and the local-cache handler. It also covers fetching through the
 * program in dns mode, popups and downloads, context menus, keys, console logging and the updater
 * repair. Tests that touch the setup file or the "mode" app setting save the old value first and
 * restore it in finally. Local servers come from Serve, which uses a free loopback port and a
 * background thread that answers through a callback. Windows are closed by sending "exit" through
 * MessageProgress and pumping until the form is disposed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using G.DeskCommon;
using G.DeskCore;
using G.DeskCore.Common;
using G.DeskCore.Control;
using log4net.Appender;
using Xilium.CefGlue;
using Xunit;

namespace GDeskCore.Tests
{
    public class ShellTests
    {
        [Fact]
        public void StartPage_LocalTerminalBootsUntilSetUp_TestTerminalOpensTheOfflinePage()
        {
            var setup = new SetupXml();
            var saved = setup.Read();
            try
            {
                // IsPosSetup "0" marks the Pos terminal as not set up, so a local start URL is
                // replaced by the boots page.
                var model = setup.Read();
                model.IsPosSetup = "0";
                setup.Write(model);
                var form = Local("http://localhost:8080/local/pos/index.html");
                var page = Page(form);
                Assert.Equal("http://localhost:8080/local/pos/boots/boots.html", page.GetMainFrame().Url);
                // The page comes from the local folder, so its source equals
                // local/boots/boots.html on disk.
                Assert.Equal(File.ReadAllText("local/boots/boots.html"), Source(page));
                // A query string on the boots URL still serves the same file.
                page.GetMainFrame().LoadUrl("http://localhost:8080/local/pos/boots/boots.html?v=2");
                Assert.Equal(File.ReadAllText("local/boots/boots.html"), Source(page));
                Assert.Equal(AppTerminalLang.GetDisplayResource().mPos, form.Text);
                Application.DoEvents();
                // During boots the splash panel is already hidden after one message pass. Once the
                // terminal is set up, as below, it stays visible.
                Assert.False(form.Controls["pnStartup"].Visible);
                Exit(form);

                // With a version stored, the terminal counts as set up and the requested index
                // page loads unchanged.
                model.IsPosSetup = "1.0.0";
                setup.Write(model);
                form = Local("http://localhost:8080/local/pos/index.html");
                Assert.Equal("http://localhost:8080/local/pos/index.html", Page(form).GetMainFrame().Url);
                Application.DoEvents();
                Assert.True(form.Controls["pnStartup"].Visible);
                Exit(form);

                form = Support.Shell(AppTerminalType.Test, "");
                // A Test terminal with an empty start URL opens local/test/index.html under the
                // working directory as a file URL, with spaces written as %20.
                Assert.Equal("file:///" + Directory.GetCurrentDirectory().Replace(" ", "%20") + "/local/test/index.html", Page(form).GetMainFrame().Url);
                Assert.Equal(AppTerminalLang.GetDisplayResource().mTest, form.Text);
                Exit(form);
            }
            finally
            {
                setup.Write(saved);
            }
        }

        [Fact]
        public void LocalCache_MissingFileOrPathLeavingTheFolder_Answers404()
        {
            // A servable file and its .mime companion are placed just outside the cache folder. A
            // 404 for the climbing path then shows the request was refused, not that the file was
            // missing.
            var outside = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outside.txt");
            File.WriteAllText(outside, "not in the cache");
            File.WriteAllText(outside + ".mime", "text/plain");
            try
            {
                var page = Support.Open("about:blank").WebBrowser.CefBrowser;
                // The second path uses ?/../../ to try to climb out of the cache folder.
                foreach (var path in new[] { "/local-cache/a/missing.js", "/local-cache/q?/../../outside.txt" })
                {
                    page.GetMainFrame().LoadUrl("http://127.0.0.1:9" + path);
                    Assert.Equal(404, page.Response.Status);
                }
            }
            finally
            {
                File.Delete(outside);
                File.Delete(outside + ".mime");
            }
        }

        [Fact]
        public void DnsMode_TheProgramFetchesGetAndPost_AndPassesA404On()
        {
            string url;
            using (Serve(out url, c =>
            {
                var body = new StreamReader(c.Request.InputStream).ReadToEnd();
                var path = c.Request.Url.AbsolutePath;
                Reply(c, path == "/gone" ? 404 : 200, "text/plain", Encoding.ASCII.GetBytes(path == "/gone" ? "missing" : c.Request.HttpMethod + " " + path + " " + body));
            }))
            {
                // dns mode makes the program fetch page requests itself. The old mode is put back
                // in finally.
                var mode = Mode("dns");
                try
                {
                    var page = Support.Open(url + "page").WebBrowser.CefBrowser;
                    // A GET has an empty body, which is why the expected text ends in a space.
                    Assert.Equal("GET /page ", Source(page));

                    var post = CefRequest.Create();
                    post.Url = url + "form";
                    post.Method = "POST";
                    post.PostData = CefPostData.Create();
                    // The two elements are sent in order, so the server reads them joined as
                    // a=1&b=2.
                    foreach (var part in new[] { "a=1&", "b=2" })
                    {
                        var element = CefPostDataElement.Create();
                        element.SetToBytes(Encoding.ASCII.GetBytes(part));
                        post.PostData.Add(element);
                    }
                    page.GetMainFrame().LoadRequest(post);
                    Assert.Equal("POST /form a=1&b=2", Source(page));

                    // The program's client passes the status on without the error page's body.
                    page.GetMainFrame().LoadUrl(url + "gone");
                    Assert.Equal(404, page.Response.Status);
                    Assert.Equal("", Source(page));
                }
                finally
                {
                    Mode(mode);
                }
            }
        }

        [Fact]
        public void FullScreen_IsRestoredAtTheNextStart_AndATestTerminalChangesNoSetupFlag()
        {
            var setup = new SetupXml();
            var saved = setup.Read();
            try
            {
                var model = setup.Read();
                // Full screen is on and all three setup flags are "0". The window must come up
                // full screen from the file alone, and setAppInstalled from a Test terminal must
                // leave every flag at "0".
                model.IsFullScreen = "1";
                model.IsPosSetup = model.IsOfficeStup = model.IsClerkSetup = "0";
                setup.Write(model);
                var form = Support.Shell(AppTerminalType.Test, "");
                Support.Pump(() => form.FormBorderStyle == FormBorderStyle.None);
                // Sent as a main-window message directly rather than through the device object.
                MessageProgress.SendMainForm(Page(form), "setAppInstalled", "{\"version\":\"2.0.0\"}");
                Exit(form);
                var after = setup.Read();
                // The order is Pos, Office and Clerk flags, then full screen.
                Assert.Equal(new[] { "0", "0", "0", "1" }, new[] { after.IsPosSetup, after.IsOfficeStup, after.IsClerkSetup, after.IsFullScreen });
            }
            finally
            {
                setup.Write(saved);
            }
        }

        [Fact]
        public void Popup_OpensAStandExplorer_DownloadAsksForAPathAndShowsOneProgressForm()
        {
            var form = Support.Shell(AppTerminalType.Pos, "about:blank");
            var page = Page(form);
            // The popup must open in a StandExplorerForm, which is tracked in FormList.
            page.RaisePopup("about:blank?popup");
            Support.Pump(() => StandExplorerForm.FormList.Count == 1);
            var popup = StandExplorerForm.FormList[0];
            Assert.Equal("about:blank?popup", popup.Controls.OfType<CefWebBrowser>().First().WebBrowser.CefBrowser.GetMainFrame().Url);
            popup.Close();

            // Seeded random content, so the saved file can be compared byte for byte.
            var report = new byte[200000];
            new Random(7).NextBytes(report);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            string url;
            using (Serve(out url, c => Reply(c, 200, "application/pdf", report)))
            {
                // The answer is armed first, so its timer is already polling when the save dialog
                // appears.
                Answer(path);
                page.GetHost().StartDownload(url + "report.pdf");
                // most records the highest number of DownloadForms open at once. The pump ends
                // once one has appeared and all have closed, and most equal to 1 means a single
                // progress form was shown.
                int most = 0;
                Support.Pump(() =>
                {
                    var open = Application.OpenForms.OfType<DownloadForm>().Count();
                    most = Math.Max(most, open);
                    return most > 0 && open == 0;
                });
                Assert.Equal(1, most);
                Assert.Equal(report, File.ReadAllBytes(path));
                File.Delete(path);

                // This time the dialog is cancelled. Once the click has happened, no DownloadForm
                // may remain.
                var answered = Answer(null);
                page.GetHost().StartDownload(url + "report.pdf");
                Support.Pump(answered);
                Application.DoEvents();
                Assert.Empty(Application.OpenForms.OfType<DownloadForm>());
            }
            Exit(form);
        }

        [Fact]
        public void ContextMenuByMode_BackspaceOutsideAFieldIsSwallowed_ConsoleLinesReachTheWebviewLog()
        {
            var page = Support.Open("about:blank?a").WebBrowser.CefBrowser;
            // Outside debug mode the context menu has no entries.
            Assert.Equal(0, page.ShowContextMenu().Count);
            var mode = Mode("debug");
            try
            {
                var menu = page.ShowContextMenu();
                var ids = Enumerable.Range(0, menu.Count).Select(menu.GetCommandIdAt);
                // In debug mode the program's own entries, with ids above 26500, must appear in
                // this order. Built-in entries with lower ids are ignored.
                Assert.Equal(new[] { 26507, 26508, 26506 }, ids.Where(id => id > 26500));
            }
            finally
            {
                Mode(mode);
            }

            page.GetMainFrame().LoadUrl("about:blank?b");
            // Backspace, key code 8, is sent with no field focused. The URL staying on ?b after
            // the earlier ?a load shows that no navigation happened.
            page.GetHost().SendKeyEvent(new CefKeyEvent { EventType = CefKeyEventType.RawKeyDown, WindowsKeyCode = 8, Character = (char)8 });
            Assert.Equal("about:blank?b", page.GetMainFrame().Url);

            // Console lines go to Logger.Webview, where source, line and message are separated by
            // four spaces.
            var log = new MemoryAppender();
            ((log4net.Repository.Hierarchy.Logger)Logger.Webview.Logger).AddAppender(log);
            page.ConsoleMessage("total 3.50", "app.js", 7);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "source:app.js    [line:7]    Message:total 3.50");
        }

        [Fact]
        public void UpdaterRepair_RestoresADifferingUpdaterFromItsBackup_LeavesEqualOnes()
        {
            var cwd = Environment.CurrentDirectory;
            // CheckUpdate works on relative names, so a fresh temp directory becomes the working
            // directory. The old directory is restored and the temp one deleted in finally.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                Directory.CreateDirectory("TempFolder");
                // Updater and backup are equal, so nothing is restored and TempFolder survives.
                // The sleep gives the check time to act before the folder is tested.
                File.WriteAllText("mwinupdater.exe", "v2");
                File.WriteAllText("mwinupdater.exe.bak", "v2");
                AppTerminal.CheckUpdate();
                Thread.Sleep(500);
                Assert.True(Directory.Exists("TempFolder"));

                // A differing updater must be overwritten from the .bak copy, and TempFolder
                // removed.
                File.WriteAllText("mwinupdater.exe", "broken");
                AppTerminal.CheckUpdate();
                // A read that meets the restore's copy in progress (Mono holds the file unshared) is "not yet".
                Support.Pump(() => { try { return File.ReadAllText("mwinupdater.exe") == "v2"; } catch (IOException) { return false; } });
                Assert.False(Directory.Exists("TempFolder"));
            }
            finally
            {
                var dir = Environment.CurrentDirectory;
                Environment.CurrentDirectory = cwd;
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// A Pos main window on startUrl, with RootUrl and IsLocal as AppTerminal.Check derives them.
        /// </summary>
        private static ShellForm Local(string startUrl)
        {
            Support.Start();
            AppTerminal.CurrentType = AppTerminalType.Pos;
            AppTerminal.StartUrl = startUrl;
            // Check must run after StartUrl is set and before ShellForm is built, since the form
            // reads what Check derives.
            AppTerminal.Check();
            var form = new ShellForm();
            form.Show();
            return form;
        }

        private static CefBrowser Page(ShellForm form)
        {
            return form.cefWebBrowser.WebBrowser.CefBrowser;
        }

        private static void Exit(ShellForm form)
        {
            MessageProgress.SendMainForm(Page(form), "exit");
            Support.Pump(() => form.IsDisposed);
        }

        /// <summary>
        /// Sets the "mode" setting and gives the old one. Mono builds AppSettings afresh from the
        /// loaded section at each read, so the section itself is changed.
        /// </summary>
        private static string Mode(string mode)
        {
            var old = ConfigurationManager.AppSettings["mode"];
            // Reaches the loaded Configuration through the non-public ConfigurationSystem property
            // and its cfg field.
            var system = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (Configuration)system.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // Only an existing "mode" key can be changed; a missing key makes Settings["mode"]
            // null.
            config.AppSettings.Settings["mode"].Value = mode;
            return old;
        }

        private static string Source(CefBrowser page)
        {
            var text = new Text();
            // The text arrives through the visitor, and Value stays null until Visit has run.
            page.GetMainFrame().GetSource(text);
            return text.Value;
        }

        private class Text : CefStringVisitor
        {
            public string Value;

            protected override void Visit(string value)
            {
                Value = value;
            }
        }

        /// <summary>
        /// Answers the next save dialog: with path, or cancelled when path is null.
        /// </summary>
        private static Func<bool> Answer(string path)
        {
            bool answered = false;
            // A Windows Forms timer, so Tick runs on the UI thread during Pump's DoEvents and can
            // click the dialog's buttons.
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm");
                if (dialog == null)
                {
                    return;
                }
                // Disposed on the first tick that finds the dialog, so only one dialog is
                // answered.
                timer.Dispose();
                answered = true;
                if (path == null)
                {
                    dialog.CancelButton.PerformClick();
                    return;
                }
                // The file name box is the ComboBox already holding report.pdf. Its text is
                // replaced with the full target path.
                Controls(dialog).OfType<ComboBox>().First(c => c.Text == "report.pdf").Text = path;
                dialog.AcceptButton.PerformClick();
            };
            timer.Start();
            // The returned function lets a test pump until the dialog has been handled.
            return () => answered;
        }

        private static IEnumerable<System.Windows.Forms.Control> Controls(System.Windows.Forms.Control parent)
        {
            // Depth-first: each child is followed by all of its descendants.
            return parent.Controls.Cast<System.Windows.Forms.Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        private static HttpListener Serve(out string url, Action<HttpListenerContext> answer)
        {
            // Finds a free loopback port by binding port 0, then releases it for the HttpListener
            // prefix.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(() =>
            {
                try
                {
                    // Requests are answered one at a time on this thread. GetContext throws once
                    // the listener is closed, and that exception, like any thrown by answer, ends
                    // the loop and the thread without a report.
                    while (true)
                    {
                        answer(server.GetContext());
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            return server;
        }

        private static void Reply(HttpListenerContext context, int status, string type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            // Setting the length before writing sends the body with a Content-Length header rather
            // than chunked.
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
