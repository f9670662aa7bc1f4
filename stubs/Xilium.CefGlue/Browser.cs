// Stand-in for the CEF browser engine (Xilium.CefGlue, not on any registry here): browsers, their host and
// main frame, navigation through the request handler, downloads, and the page simulation that tests use
// where a page or a user acts and CEF has no public entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Xilium.CefGlue
{
    public sealed class CefWindowInfo
    {
        private CefWindowInfo()
        {
        }

        public static CefWindowInfo Create() { return new CefWindowInfo(); }
        public IntPtr ParentHandle { get; set; }
        public string Name { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public void SetAsChild(IntPtr parentHandle, CefRectangle rect)
        {
            ParentHandle = parentHandle;
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }

        public void SetAsPopup(IntPtr parentHandle, string name)
        {
            ParentHandle = parentHandle;
            Name = name;
        }
    }

    public sealed class CefBrowserHost
    {
        private static int _downloads;
        private readonly CefBrowser _browser;
        private readonly CefWindowInfo _windowInfo;
        private bool _focused;

        internal CefBrowserHost(CefBrowser browser, CefWindowInfo windowInfo)
        {
            _browser = browser;
            _windowInfo = windowInfo;
        }

        /// <summary>
        /// Creates the browser, calls OnAfterCreated and loads the url, all before returning.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            // The settings argument is dropped here. In CEF, the CefBrowserSettings passed here
            // set the new browser's options, such as whether scripts may run.
            Create(windowInfo, client, url, false);
        }

        internal static CefBrowser Create(CefWindowInfo windowInfo, CefClient client, string url, bool popup)
        {
            var browser = new CefBrowser(windowInfo, client, popup);
            if (CefRuntime.RenderHandler != null)
            {
                // OnBrowserCreated is called here in the same process, before the call returns. In
                // CEF it runs in the render process once the browser process has created the
                // browser.
                CefRuntime.RenderHandler.OnBrowserCreated(browser);
            }
            var lifeSpan = client.GetLifeSpanHandler();
            if (lifeSpan != null)
            {
                lifeSpan.OnAfterCreated(browser);
            }
            browser.Navigate(NewRequest(url), CefNavigationType.Other);
            return browser;
        }

        internal static CefRequest NewRequest(string url)
        {
            var request = CefRequest.Create();
            request.Url = url;
            return request;
        }

        /// <summary>
        /// The browser draws into no window of its own: its handle is the parent's.
        /// </summary>
        public IntPtr GetWindowHandle() { return _windowInfo.ParentHandle; }

        /// <summary>
        /// forceClose is ignored, and the page gets no say in closing. In CEF, a false forceClose
        /// lets the page's onbeforeunload handler keep the browser open.
        /// </summary>
        public void CloseBrowser(bool forceClose = false) { _browser.Close(); }

        /// <summary>
        /// The inspector is not part of the stand-in.
        /// </summary>
        public void ShowDevTools(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings browserSettings, CefPoint inspectElementAt)
        {
        }

        public void SetFocus(bool focus)
        {
            var handler = _browser.Client.GetFocusHandler();
            bool gained = focus && !_focused;
            _focused = focus;
            if (gained && handler != null)
            {
                handler.OnGotFocus(_browser);
            }
        }

        /// <summary>
        /// The keyboard handler sees the event first, with FocusOnEditableField taken from the page's
        /// focused node; unhandled, Backspace outside an editable field takes the page back, as the
        /// renderer did.
        /// </summary>
        public void SendKeyEvent(CefKeyEvent keyEvent)
        {
            keyEvent.FocusOnEditableField = _browser.FocusedNode != null && _browser.FocusedNode.IsEditable;
            var handler = _browser.Client.GetKeyboardHandler();
            bool shortcut;
            if (handler != null && (handler.OnPreKeyEvent(_browser, keyEvent, IntPtr.Zero, out shortcut) || handler.OnKeyEvent(_browser, keyEvent, IntPtr.Zero)))
            {
                return;
            }
            bool down = keyEvent.EventType == CefKeyEventType.RawKeyDown || keyEvent.EventType == CefKeyEventType.KeyDown;
            if (down && (keyEvent.WindowsKeyCode == 8 || keyEvent.Character == 8) && !keyEvent.FocusOnEditableField)
            {
                _browser.GoBack();
            }
        }

        /// <summary>
        /// Asks for the headers on a worker, then from the message loop calls OnBeforeDownload; the
        /// path given to Continue receives the body, each step reported through OnDownloadUpdated.
        /// </summary>
        public void StartDownload(string url)
        {
            new Thread(() =>
            {
                WebResponse response;
                try
                {
                    response = WebRequest.Create(url).GetResponse();
                }
                catch (Exception)
                {
                    return;
                }
                var item = new CefDownloadItem
                {
                    Id = (uint)Interlocked.Increment(ref _downloads),
                    Url = url,
                    StartTime = DateTime.Now,
                    TotalBytes = Math.Max(0, response.ContentLength),
                    MimeType = string.IsNullOrEmpty(response.ContentType) ? "application/octet-stream" : response.ContentType.Split(';')[0].Trim(),
                    ContentDisposition = response.Headers["Content-Disposition"]
                };
                var named = Regex.Match(item.ContentDisposition ?? string.Empty, "filename=\"?([^\";]+)");
                item.SuggestedFileName = named.Success ? named.Groups[1].Value : Path.GetFileName(new Uri(url).LocalPath);
                if (string.IsNullOrEmpty(item.SuggestedFileName))
                {
                    item.SuggestedFileName = "download";
                }
                CefRuntime.Post(() =>
                {
                    var handler = _browser.Client.GetDownloadHandler();
                    // An empty path makes GetFullPath resolve the suggested name against the
                    // current directory. CEF instead uses its own default directory for an empty
                    // download path.
                    var callback = new CefBeforeDownloadCallback(path => Save(handler, response, item, string.IsNullOrEmpty(path) ? item.SuggestedFileName : path));
                    if (handler != null)
                    {
                        handler.OnBeforeDownload(_browser, item.Copy(), item.SuggestedFileName, callback);
                    }
                    if (!callback.Used)
                    {
                        response.Close();
                    }
                });
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The worker reads the next chunk only after the last update was handled, so a Cancel from
        /// OnDownloadUpdated stops the download before more of it arrives.
        /// </summary>
        private void Save(CefDownloadHandler handler, WebResponse response, CefDownloadItem item, string path)
        {
            item.FullPath = Path.GetFullPath(path);
            item.IsInProgress = true;
            var control = new CefDownloadItemCallback();
            var handled = new AutoResetEvent(false);
            Action report = () =>
            {
                var snapshot = item.Copy();
                CefRuntime.Post(() =>
                {
                    handler.OnDownloadUpdated(_browser, snapshot, control);
                    handled.Set();
                });
            };
            report();
            new Thread(() =>
            {
                try
                {
                    using (response)
                    using (var input = response.GetResponseStream())
                    using (var file = File.Create(item.FullPath))
                    {
                        var buffer = new byte[65536];
                        int n;
                        while (handled.WaitOne() && !control.Cancelled && (n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, n);
                            item.ReceivedBytes += n;
                            // This is the average rate since StartTime, not a recent-rate estimate
                            // as CEF reports. For example, 1000000 bytes received 4 seconds after
                            // the start gives 250000.
                            item.CurrentSpeed = (long)(item.ReceivedBytes / Math.Max(0.001, (DateTime.Now - item.StartTime).TotalSeconds));
                            report();
                        }
                    }
                }
                catch (Exception)
                {
                    control.Cancel();
                }
                item.IsInProgress = false;
                item.EndTime = DateTime.Now;
                item.IsCanceled = control.Cancelled;
                item.IsComplete = !control.Cancelled;
                if (item.IsCanceled && File.Exists(item.FullPath))
                {
                    File.Delete(item.FullPath);
                }
                report();
            }) { IsBackground = true }.Start();
        }
    }

    public sealed class CefBrowser
    {
        private static int _lastId;
        private readonly CefBrowserHost _host;
        private readonly CefFrame _frame;
        private readonly List<string> _history = new List<string>();
        private int _index = -1;

        internal CefBrowser(CefWindowInfo windowInfo, CefClient client, bool popup)
        {
            Client = client;
            IsPopup = popup;
            Identifier = Interlocked.Increment(ref _lastId);
            _host = new CefBrowserHost(this, windowInfo);
            _frame = new CefFrame(this);
        }

        internal CefClient Client { get; private set; }
        internal CefDomNode FocusedNode { get; private set; }

        public int Identifier { get; private set; }
        public bool IsPopup { get; private set; }
        public bool IsLoading { get; private set; }
        public bool CanGoBack { get { return _index > 0; } }
        public bool CanGoForward { get { return _index < _history.Count - 1; } }
        public CefBrowserHost GetHost() { return _host; }
        public CefFrame GetMainFrame() { return _frame; }

        public void GoBack()
        {
            if (CanGoBack)
            {
                _index--;
                Navigate(CefBrowserHost.NewRequest(_history[_index]), CefNavigationType.BackForward);
            }
        }

        public void Reload()
        {
            Navigate(CefBrowserHost.NewRequest(_frame.Url), CefNavigationType.Reload);
        }

        public void ReloadIgnoreCache()
        {
            // This is the same as Reload here, whereas CEF's ReloadIgnoreCache also bypasses its
            // cache.
            Reload();
        }

        /// <summary>
        /// A load runs to its end inside the call that starts it, so there is none left to stop.
        /// </summary>
        public void StopLoad()
        {
        }

        /// <summary>
        /// Delivered at once: to the app's render process handler, or to this browser's client.
        /// </summary>
        public bool SendProcessMessage(CefProcessId target, CefProcessMessage message)
        {
            var copy = message.Copy();
            if (target == CefProcessId.Browser)
            {
                Client.OnProcessMessageReceived(this, CefProcessId.Renderer, copy);
                return true;
            }
            var render = CefRuntime.RenderHandler;
            if (render != null)
            {
                render.OnProcessMessageReceived(this, CefProcessId.Browser, copy);
            }
            return render != null;
        }

        /// <summary>
        /// One navigation as CEF runs it: OnBeforeNavigation, OnBeforeBrowse, loading state, the
        /// request handler's resource handler read through (or the URL fetched), OnLoadError on a
        /// failure, OnLoadStart, a new script context, OnLoadEnd with the status, loading state.
        /// </summary>
        internal void Navigate(CefRequest request, CefNavigationType type)
        {
            var render = CefRuntime.RenderHandler;
            var requests = Client.GetRequestHandler();
            var load = Client.GetLoadHandler();
            if ((render != null && render.OnBeforeNavigation(this, _frame, request, type, false))
                || (requests != null && requests.OnBeforeBrowse(this, _frame, request, false)))
            {
                return;
            }
            if (type != CefNavigationType.BackForward && type != CefNavigationType.Reload)
            {
                _history.RemoveRange(_index + 1, _history.Count - _index - 1);
                _history.Add(request.Url);
                _index++;
            }
            IsLoading = true;
            if (load != null)
            {
                load.OnLoadingStateChange(this, true, CanGoBack, CanGoForward);
            }
            var handler = requests != null ? requests.GetResourceHandler(this, _frame, request) : null;
            var response = CefResponse.Create();
            var error = CefErrorCode.None;
            var body = handler != null ? ReadThrough(handler, request, response, ref error) : Fetch(request, response, ref error);
            _frame.Url = request.Url;
            _frame.Source = Encoding.UTF8.GetString(body ?? new byte[0]);
            Response = response;
            if (error != CefErrorCode.None && load != null)
            {
                load.OnLoadError(this, _frame, error, "net::ERR_" + error.ToString().ToUpperInvariant(), request.Url);
            }
            if (load != null)
            {
                load.OnLoadStart(this, _frame);
            }
            CreateContext(render);
            if (load != null)
            {
                load.OnLoadEnd(this, _frame, response.Status);
            }
            IsLoading = false;
            if (load != null)
            {
                load.OnLoadingStateChange(this, false, CanGoBack, CanGoForward);
            }
        }

        private static byte[] ReadThrough(CefResourceHandler handler, CefRequest request, CefResponse response, ref CefErrorCode error)
        {
            var callback = new CefCallback();
            if (!handler.ProcessRequest(request, callback) || !callback.Wait())
            {
                handler.Cancel();
                error = CefErrorCode.Aborted;
                return null;
            }
            long length;
            string redirectUrl;
            // redirectUrl is never followed here, so every navigation runs with isRedirect false.
            // In CEF, a non-empty redirectUrl redirects the request to that URL.
            handler.GetResponseHeaders(response, out length, out redirectUrl);
            var body = new MemoryStream();
            var buffer = new byte[65536];
            while (length < 0 || body.Length < length)
            {
                var more = new CefCallback();
                int read;
                int wanted = (int)(length < 0 ? buffer.Length : Math.Min(buffer.Length, length - body.Length));
                if (!handler.ReadResponse(new MemoryStream(buffer), wanted, out read, more))
                {
                    break;
                }
                body.Write(buffer, 0, read);
                if (read == 0 && !more.Wait())
                {
                    handler.Cancel();
                    error = CefErrorCode.Aborted;
                    break;
                }
            }
            return body.ToArray();
        }

        /// <summary>
        /// No resource handler: the browser's own network load. An HTTP error still loads its page.
        /// </summary>
        private static byte[] Fetch(CefRequest request, CefResponse response, ref CefErrorCode error)
        {
            if (request.Url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            WebResponse web = null;
            try
            {
                // No CookieContainer is set, so cookies are neither sent nor kept between loads.
                // CEF keeps them in its cookie store.
                var web_request = WebRequest.Create(request.Url);
                web_request.Method = request.Method;
                web_request.Timeout = CefCallback.Timeout;
                if (request.PostData != null)
                {
                    var data = request.PostData.GetBytes();
                    using (var stream = web_request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }
                web = web_request.GetResponse();
            }
            catch (WebException ex)
            {
                web = ex.Response;
                error = web == null ? (ex.Status == WebExceptionStatus.Timeout ? CefErrorCode.TimedOut : CefErrorCode.Failed) : CefErrorCode.None;
            }
            catch (Exception)
            {
                error = CefErrorCode.Failed;
            }
            if (web == null)
            {
                return null;
            }
            using (web)
            using (var body = new MemoryStream())
            {
                var http = web as HttpWebResponse;
                response.Status = http != null ? (int)http.StatusCode : 200;
                response.StatusText = http != null ? http.StatusDescription : "OK";
                response.MimeType = (web.ContentType ?? string.Empty).Split(';')[0].Trim();
                response.SetHeaderMap(web.Headers);
                web.GetResponseStream().CopyTo(body);
                return body.ToArray();
            }
        }

        /// <summary>
        /// The page's script context: a global with navigator, JSON and the registered extensions'
        /// objects, each with one function per native function its script declares.
        /// </summary>
        private void CreateContext(CefRenderProcessHandler render)
        {
            var old = _frame.V8Context;
            if (old != null)
            {
                old.IsValid = false;
                if (render != null)
                {
                    render.OnContextReleased(this, _frame, old);
                }
            }
            var context = new CefV8Context(this, _frame);
            var global = context.GetGlobal();
            context.Enter();
            try
            {
                global.SetValue("navigator", CefV8Value.CreateObject(null));
                var json = CefV8Value.CreateObject(null);
                json.SetValue("parse", CefV8Value.CreateFunction("parse", new JsonHandler()));
                json.SetValue("stringify", CefV8Value.CreateFunction("stringify", new JsonHandler()));
                global.SetValue("JSON", json);
                lock (CefRuntime.Extensions)
                {
                    foreach (var extension in CefRuntime.Extensions)
                    {
                        var name = Regex.Match(extension.Item2, @"var\s+([\w$]+)");
                        if (!name.Success)
                        {
                            continue;
                        }
                        if (!global.HasValue(name.Groups[1].Value))
                        {
                            global.SetValue(name.Groups[1].Value, CefV8Value.CreateObject(null));
                        }
                        var target = global.GetValue(name.Groups[1].Value);
                        foreach (Match native in Regex.Matches(extension.Item2, @"native\s+function\s+([\w$]+)\s*\("))
                        {
                            target.SetValue(native.Groups[1].Value, CefV8Value.CreateFunction(native.Groups[1].Value, extension.Item3));
                        }
                    }
                }
                _frame.V8Context = context;
                if (render != null)
                {
                    render.OnContextCreated(this, _frame, context);
                }
            }
            finally
            {
                context.Exit();
            }
        }

        internal void Close()
        {
            var lifeSpan = Client.GetLifeSpanHandler();
            if (lifeSpan != null)
            {
                // The answer from DoClose is ignored, and OnBeforeClose follows at once. In CEF, a
                // true from DoClose leaves closing the window to the client, and OnBeforeClose
                // comes only when the browser is actually destroyed.
                lifeSpan.DoClose(this);
                lifeSpan.OnBeforeClose(this);
            }
            if (CefRuntime.RenderHandler != null)
            {
                CefRuntime.RenderHandler.OnBrowserDestroyed(this);
            }
            if (_frame.V8Context != null)
            {
                _frame.V8Context.IsValid = false;
            }
        }

        // ---- Page simulation (stand-in only; CEF has no public entry for these page or user actions) ----

        /// <summary>
        /// The main frame's last response (status, MIME type, headers).
        /// </summary>
        public CefResponse Response { get; private set; }

        /// <summary>
        /// The page asks for a popup: OnBeforePopup, then, unless cancelled, a new popup browser on
        /// the client the handler leaves (returned; null when cancelled).
        /// </summary>
        public CefBrowser RaisePopup(string targetUrl)
        {
            var lifeSpan = Client.GetLifeSpanHandler();
            var windowInfo = CefWindowInfo.Create();
            var client = Client;
            bool noJavascriptAccess = false;
            if (lifeSpan != null && lifeSpan.OnBeforePopup(this, _frame, targetUrl, string.Empty, new CefPopupFeatures(), windowInfo, ref client, new CefBrowserSettings(), ref noJavascriptAccess))
            {
                return null;
            }
            return CefBrowserHost.Create(windowInfo, client, targetUrl, true);
        }

        /// <summary>
        /// Focus moves to node (null: to no node) in the page.
        /// </summary>
        public void FocusNode(CefDomNode node)
        {
            FocusedNode = node;
            if (CefRuntime.RenderHandler != null)
            {
                CefRuntime.RenderHandler.OnFocusedNodeChanged(this, _frame, node);
            }
        }

        /// <summary>
        /// The page writes a console line; returns the display handler's answer.
        /// </summary>
        public bool ConsoleMessage(string message, string source, int line)
        {
            var display = Client.GetDisplayHandler();
            return display != null && display.OnConsoleMessage(this, message, source, line);
        }

        public void TitleChange(string title)
        {
            var display = Client.GetDisplayHandler();
            if (display != null)
            {
                display.OnTitleChange(this, title);
            }
        }

        /// <summary>
        /// The user right-clicks the page: CEF's default items (Back, Forward, Print, View source)
        /// go through OnBeforeContextMenu; the menu shown is what the model then holds.
        /// </summary>
        public CefMenuModel ShowContextMenu()
        {
            var model = new CefMenuModel();
            model.AddItem(100, "Back");
            model.AddItem(101, "Forward");
            model.AddSeparator();
            model.AddItem(131, "Print...");
            model.AddItem(132, "View source");
            var menu = Client.GetContextMenuHandler();
            if (menu != null)
            {
                menu.OnBeforeContextMenu(this, _frame, new CefContextMenuParams(), model);
            }
            return model;
        }

        /// <summary>
        /// The user picks a context menu item.
        /// </summary>
        public bool ContextMenuCommand(int commandId)
        {
            var menu = Client.GetContextMenuHandler();
            // A command the handler does not take does nothing here. In CEF, the default items
            // such as Back, Forward and Print then run their own action.
            return menu != null && menu.OnContextMenuCommand(this, _frame, new CefContextMenuParams(), commandId, CefEventFlags.None);
        }
    }

    public sealed class CefFrame
    {
        private readonly CefBrowser _browser;

        internal CefFrame(CefBrowser browser)
        {
            _browser = browser;
            Url = string.Empty;
        }

        /// <summary>
        /// Only this one frame exists. Iframes get no CefFrame here, unlike CEF, which gives each
        /// frame its own.
        /// </summary>
        public bool IsMain { get { return true; } }
        public CefBrowser Browser { get { return _browser; } }
        public string Url { get; internal set; }
        public CefV8Context V8Context { get; internal set; }
        internal string Source { get; set; }

        public void LoadUrl(string url)
        {
            _browser.Navigate(CefBrowserHost.NewRequest(url), CefNavigationType.Other);
        }

        public void LoadRequest(CefRequest request)
        {
            _browser.Navigate(request, request.PostData != null ? CefNavigationType.FormSubmitted : CefNavigationType.Other);
        }

        /// <summary>
        /// The loaded document's text (the response body as UTF-8).
        /// </summary>
        public void GetSource(CefStringVisitor visitor)
        {
            // The visitor is called before GetSource returns. CEF delivers the source to the
            // visitor asynchronously, later.
            visitor.Visit(Source ?? string.Empty);
        }

        /// <summary>
        /// No script runs here. The one form understood is a call of a global function with JSON
        /// literal arguments, e.g. f("a", 1, {"b": 2}); it runs with the page's context entered. A
        /// missing function, bad arguments or a thrown exception become a console line as in a page.
        /// </summary>
        public void ExecuteJavaScript(string code, string url, int line)
        {
            var call = Regex.Match(code ?? string.Empty, @"^\s*([\w$]+)\s*\((.*)\)\s*;?\s*$", RegexOptions.Singleline);
            // Any other code, or a call made before the first load has created a context, is
            // dropped with no console line. CEF would run such code as script.
            if (!call.Success || V8Context == null)
            {
                return;
            }
            string error = null;
            var function = V8Context.GetGlobal().GetValue(call.Groups[1].Value);
            if (!function.IsFunction)
            {
                error = "Uncaught ReferenceError: " + call.Groups[1].Value + " is not defined";
            }
            else
            {
                try
                {
                    var args = CefV8Value.Parse("[" + call.Groups[2].Value + "]");
                    V8Context.Enter();
                    try
                    {
                        function.ExecuteFunction(null, Enumerable.Range(0, args.GetArrayLength()).Select(i => args.GetValue(i)).ToArray());
                    }
                    finally
                    {
                        V8Context.Exit();
                    }
                    if (function.HasException)
                    {
                        error = function.GetException().Message;
                    }
                }
                catch (Newtonsoft.Json.JsonException ex)
                {
                    error = "Uncaught SyntaxError: " + ex.Message;
                }
            }
            if (error != null)
            {
                _browser.ConsoleMessage(error, url ?? Url, line);
            }
        }
    }
}
