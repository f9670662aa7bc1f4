// Stand-in for the CEF browser engine (Xilium.CefGlue, not on any registry here): requests, responses,
// callbacks, messages, DOM nodes, menus and the value types and enums the handlers receive.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace Xilium.CefGlue
{
    public enum CefProcessId { Browser, Renderer }
    public enum CefThreadId { UI, DB, File, FileUserBlocking, ProcessLauncher, Cache, IO, Renderer }
    public enum CefNavigationType { LinkClicked, FormSubmitted, BackForward, Reload, FormResubmitted, Other }
    public enum CefErrorCode { None = 0, Failed = -2, Aborted = -3, TimedOut = -7 }
    public enum CefTerminationStatus { AbnormalTermination, ProcessWasKilled, ProcessCrashed }
    public enum CefFocusSource { Navigation, System }
    public enum CefKeyEventType { RawKeyDown, KeyDown, KeyUp, Char }

    [Flags]
    public enum CefEventFlags
    {
        None = 0,
        CapsLockOn = 1 << 0,
        ShiftDown = 1 << 1,
        ControlDown = 1 << 2,
        AltDown = 1 << 3,
        LeftMouseButton = 1 << 4,
        MiddleMouseButton = 1 << 5,
        RightMouseButton = 1 << 6,
        CommandDown = 1 << 7,
        NumLockOn = 1 << 8,
        IsKeyPad = 1 << 9,
        IsLeft = 1 << 10,
        IsRight = 1 << 11
    }

    public struct CefRectangle
    {
        public CefRectangle(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public struct CefPoint
    {
        public CefPoint(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public sealed class CefRequest
    {
        private NameValueCollection _headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);

        private CefRequest()
        {
            Method = "GET";
        }

        public static CefRequest Create() { return new CefRequest(); }
        public string Url { get; set; }
        public string Method { get; set; }
        public CefPostData PostData { get; set; }
        public NameValueCollection GetHeaderMap() { return new NameValueCollection(_headers); }
        public void SetHeaderMap(NameValueCollection headers) { _headers = new NameValueCollection(headers); }
    }

    public sealed class CefResponse
    {
        private NameValueCollection _headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);

        private CefResponse()
        {
        }

        public static CefResponse Create() { return new CefResponse(); }
        public int Status { get; set; }
        public string StatusText { get; set; }
        public string MimeType { get; set; }
        public NameValueCollection GetHeaderMap() { return new NameValueCollection(_headers); }
        public void SetHeaderMap(NameValueCollection headers) { _headers = new NameValueCollection(headers); }
    }

    public sealed class CefPostData
    {
        private readonly List<CefPostDataElement> _elements = new List<CefPostDataElement>();

        private CefPostData()
        {
        }

        public static CefPostData Create() { return new CefPostData(); }
        public CefPostDataElement[] GetElements() { return _elements.ToArray(); }

        public bool Add(CefPostDataElement element)
        {
            _elements.Add(element);
            return true;
        }

        internal byte[] GetBytes() { return _elements.SelectMany(e => e.GetBytes()).ToArray(); }
    }

    public sealed class CefPostDataElement
    {
        private byte[] _bytes = new byte[0];

        private CefPostDataElement()
        {
        }

        public static CefPostDataElement Create() { return new CefPostDataElement(); }
        public long BytesCount { get { return _bytes.Length; } }
        public void SetToBytes(byte[] bytes) { _bytes = (byte[])bytes.Clone(); }
        public byte[] GetBytes() { return (byte[])_bytes.Clone(); }
    }

    /// <summary>
    /// Continue or Cancel may come from any thread; the reader waits for one of them.
    /// </summary>
    public sealed class CefCallback
    {
        /// <summary>
        /// Wait gives false when neither Continue nor Cancel comes within these 30 seconds; CEF's
        /// callback has no such time limit.
        /// </summary>
        internal const int Timeout = 30000;
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private volatile bool _cancelled;

        internal CefCallback()
        {
        }

        public void Continue()
        {
            _done.Set();
        }

        public void Cancel()
        {
            _cancelled = true;
            _done.Set();
        }

        internal bool Wait()
        {
            return _done.WaitOne(Timeout) && !_cancelled;
        }
    }

    public sealed class CefDownloadItem
    {
        internal CefDownloadItem()
        {
        }

        public bool IsInProgress { get; internal set; }
        public bool IsComplete { get; internal set; }
        public bool IsCanceled { get; internal set; }
        public long CurrentSpeed { get; internal set; }
        public long TotalBytes { get; internal set; }
        public long ReceivedBytes { get; internal set; }
        public DateTime StartTime { get; internal set; }
        public DateTime EndTime { get; internal set; }
        public string FullPath { get; internal set; }
        public uint Id { get; internal set; }
        public string Url { get; internal set; }
        public string SuggestedFileName { get; internal set; }
        public string ContentDisposition { get; internal set; }
        public string MimeType { get; internal set; }

        public int PercentComplete
        {
            get { return TotalBytes > 0 ? (int)(ReceivedBytes * 100 / TotalBytes) : -1; }
        }

        internal CefDownloadItem Copy() { return (CefDownloadItem)MemberwiseClone(); }
    }

    public sealed class CefBeforeDownloadCallback
    {
        private readonly Action<string> _continue;

        internal CefBeforeDownloadCallback(Action<string> onContinue)
        {
            _continue = onContinue;
        }

        internal bool Used { get; private set; }

        /// <summary>
        /// The stand-in has no dialog of its own: the file goes to downloadPath.
        /// </summary>
        public void Continue(string downloadPath, bool showDialog)
        {
            Used = true;
            _continue(downloadPath);
        }
    }

    public sealed class CefDownloadItemCallback
    {
        internal CefDownloadItemCallback()
        {
        }

        internal bool Cancelled { get; private set; }

        public void Cancel()
        {
            // Only records the request in Cancelled, whereas CEF's Cancel stops the download
            // itself.
            Cancelled = true;
        }
    }

    public sealed class CefKeyEvent
    {
        public CefKeyEventType EventType { get; set; }
        public CefEventFlags Modifiers { get; set; }
        public int WindowsKeyCode { get; set; }
        public int NativeKeyCode { get; set; }
        public bool IsSystemKey { get; set; }
        public char Character { get; set; }
        public char UnmodifiedCharacter { get; set; }
        public bool FocusOnEditableField { get; set; }
    }

    /// <summary>
    /// An element of the page. The public constructor is the stand-in's page simulation (CEF has
    /// none): a tag name and attribute name/value pairs, e.g. new CefDomNode("input", "type", "password").
    /// </summary>
    public sealed class CefDomNode
    {
        private static readonly string[] NotEditable = { "button", "checkbox", "color", "file", "hidden", "image", "radio", "range", "reset", "submit" };
        private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CefDomNode(string tagName, params string[] attributes)
        {
            ElementTagName = tagName.ToUpperInvariant();
            for (int i = 0; i + 1 < attributes.Length; i += 2)
            {
                _attributes[attributes[i]] = attributes[i + 1];
            }
        }

        public string ElementTagName { get; private set; }
        public bool HasAttribute(string attrName) { return _attributes.ContainsKey(attrName); }
        public string GetAttribute(string attrName) { string v; return _attributes.TryGetValue(attrName, out v) ? v : null; }

        /// <summary>
        /// As the browser reports it: an input's type attribute in lower case ("text" when absent),
        /// "textarea", "select-one", a button's type ("submit" when absent).
        /// </summary>
        public string FormControlElementType
        {
            get
            {
                switch (ElementTagName)
                {
                    // An unknown type value such as "foo" comes back as written, whereas a browser
                    // reports such an input as "text".
                    case "INPUT": return string.IsNullOrEmpty(GetAttribute("type")) ? "text" : GetAttribute("type").ToLowerInvariant();
                    case "TEXTAREA": return "textarea";
                    case "SELECT": return HasAttribute("multiple") ? "select-multiple" : "select-one";
                    case "BUTTON": return string.IsNullOrEmpty(GetAttribute("type")) ? "submit" : GetAttribute("type").ToLowerInvariant();
                    default: return string.Empty;
                }
            }
        }

        public bool IsEditable
        {
            get
            {
                bool input = (ElementTagName == "INPUT" && Array.IndexOf(NotEditable, FormControlElementType) < 0) || ElementTagName == "TEXTAREA";
                // Any contenteditable attribute counts here, even contenteditable="false", which a
                // browser treats as not editable.
                return (input && !HasAttribute("readonly") && !HasAttribute("disabled")) || HasAttribute("contenteditable");
            }
        }
    }

    public sealed class CefDomDocument
    {
        internal CefDomDocument()
        {
        }
    }

    public sealed class CefListValue
    {
        private readonly List<object> _values = new List<object>();

        private CefListValue()
        {
        }

        public static CefListValue Create() { return new CefListValue(); }
        public int Count { get { return _values.Count; } }
        public bool SetString(int index, string value) { return Set(index, value); }
        public bool SetInt(int index, int value) { return Set(index, value); }
        public bool SetBool(int index, bool value) { return Set(index, value); }
        public string GetString(int index) { return Get(index) as string; }
        public int GetInt(int index) { return Get(index) is int ? (int)Get(index) : 0; }
        public bool GetBool(int index) { return Get(index) is bool && (bool)Get(index); }

        private bool Set(int index, object value)
        {
            while (_values.Count <= index)
            {
                _values.Add(null);
            }
            _values[index] = value;
            return true;
        }

        private object Get(int index)
        {
            return index >= 0 && index < _values.Count ? _values[index] : null;
        }

        internal CefListValue Copy()
        {
            var copy = new CefListValue();
            copy._values.AddRange(_values);
            return copy;
        }
    }

    public sealed class CefProcessMessage
    {
        private CefProcessMessage(string name, CefListValue arguments)
        {
            Name = name;
            Arguments = arguments;
        }

        public static CefProcessMessage Create(string name) { return new CefProcessMessage(name, CefListValue.Create()); }
        public string Name { get; private set; }
        public CefListValue Arguments { get; private set; }
        public CefProcessMessage Copy() { return new CefProcessMessage(Name, Arguments.Copy()); }
    }

    /// <summary>
    /// Items are (command id, label); a separator has id -1 and no label.
    /// </summary>
    public sealed class CefMenuModel
    {
        private readonly List<KeyValuePair<int, string>> _items = new List<KeyValuePair<int, string>>();

        internal CefMenuModel()
        {
        }

        public int Count { get { return _items.Count; } }
        public int GetCommandIdAt(int index) { return index >= 0 && index < Count ? _items[index].Key : -1; }
        public string GetLabelAt(int index) { return index >= 0 && index < Count ? _items[index].Value : null; }

        public bool Clear()
        {
            _items.Clear();
            return true;
        }

        public bool AddItem(int commandId, string label)
        {
            _items.Add(new KeyValuePair<int, string>(commandId, label));
            return true;
        }

        public bool AddSeparator()
        {
            return AddItem(-1, null);
        }
    }

    public sealed class CefContextMenuParams
    {
        internal CefContextMenuParams()
        {
        }
    }

    /// <summary>
    /// Carries no settings in this stub, unlike CefGlue's class, whose properties set fonts,
    /// encodings and feature switches for each browser.
    /// </summary>
    public sealed class CefBrowserSettings { }

    public sealed class CefPopupFeatures
    {
        internal CefPopupFeatures()
        {
        }
    }

    /// <summary>
    /// CefGlue's cookie carries a name, value, domain, path and expiry, while this one carries
    /// nothing.
    /// </summary>
    public sealed class CefCookie { }

    public sealed class CefAuthCallback
    {
        private CefAuthCallback()
        {
        }
    }

    public sealed class CefWebPluginInfo
    {
        private CefWebPluginInfo()
        {
        }
    }

    public sealed class CefSchemeRegistrar
    {
        private CefSchemeRegistrar()
        {
        }
    }
}
