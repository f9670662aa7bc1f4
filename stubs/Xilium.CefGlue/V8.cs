// Stand-in for the CEF browser engine (Xilium.CefGlue, not on any registry here): script values and
// contexts held in memory. No script runs; JSON.parse/stringify on the global do real work.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xilium.CefGlue
{
    [Flags]
    public enum CefV8PropertyAttribute
    {
        None = 0,
        ReadOnly = 1,
        DontEnum = 2,
        DontDelete = 4
    }

    [Flags]
    public enum CefV8AccessControl
    {
        Default = 0,
        AllCanRead = 1,
        AllCanWrite = 2,
        ProhibitsOverwriting = 4
    }

    public abstract class CefV8Handler
    {
        protected internal abstract bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception);
    }

    public abstract class CefV8Accessor
    {
        protected internal abstract bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception);

        protected internal abstract bool Set(string name, CefV8Value obj, CefV8Value value, out string exception);
    }

    public sealed class CefV8Exception
    {
        internal CefV8Exception(string message, string sourceLine, string resourceName, int line)
        {
            Message = message;
            SourceLine = sourceLine;
            ScriptResourceName = resourceName;
            LineNumber = line;
        }

        public string Message { get; private set; }
        public string SourceLine { get; private set; }
        public string ScriptResourceName { get; private set; }
        public int LineNumber { get; private set; }
    }

    public sealed class CefV8StackTrace
    {
        internal CefV8StackTrace()
        {
        }
    }

    public sealed class CefV8Context
    {
        // Contexts entered on this thread, innermost last (as V8 keeps them per thread).
        [ThreadStatic]
        private static List<CefV8Context> _entered;

        private readonly CefBrowser _browser;
        private readonly CefFrame _frame;
        private readonly CefV8Value _global = CefV8Value.CreateObject(null);

        internal CefV8Context(CefBrowser browser, CefFrame frame)
        {
            _browser = browser;
            _frame = frame;
            IsValid = true;
        }

        private static List<CefV8Context> Entered
        {
            get { return _entered ?? (_entered = new List<CefV8Context>()); }
        }

        public static bool InContext
        {
            get { return Entered.Count > 0; }
        }

        public bool IsValid { get; internal set; }

        public static CefV8Context GetCurrentContext()
        {
            return InContext ? Entered[Entered.Count - 1] : null;
        }

        public static CefV8Context GetEnteredContext()
        {
            // Always the same as the current context here, whereas in CEF the entered context can
            // differ from the current one when script calls into another context's code.
            return GetCurrentContext();
        }

        public bool Enter()
        {
            Entered.Add(this);
            return true;
        }

        public bool Exit()
        {
            int i = Entered.LastIndexOf(this);
            if (i < 0)
            {
                return false;
            }
            Entered.RemoveAt(i);
            return true;
        }

        public CefBrowser GetBrowser()
        {
            return _browser;
        }

        public CefFrame GetFrame()
        {
            return _frame;
        }

        public CefV8Value GetGlobal()
        {
            return _global;
        }

        /// <summary>
        /// No script runs here: the code is taken as a global name, whose value is returned, or a
        /// ReferenceError when the global has no such property.
        /// </summary>
        public bool TryEval(string code, out CefV8Value returnValue, out CefV8Exception exception)
        {
            var name = code.Trim().TrimEnd(';').Trim();
            if (_global.HasValue(name))
            {
                returnValue = _global.GetValue(name);
                exception = null;
                return true;
            }
            returnValue = null;
            exception = new CefV8Exception("Uncaught ReferenceError: " + name + " is not defined", code, null, 1);
            return false;
        }
    }

    public sealed class CefV8Value
    {
        private enum Kind { Undefined, Null, Bool, Number, String, Object, Array, Function }

        private readonly Kind _kind;
        private bool _bool;
        private double _number;
        private string _string;
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, CefV8Value> _props = new Dictionary<string, CefV8Value>();
        private readonly HashSet<string> _accessed = new HashSet<string>();
        private readonly List<CefV8Value> _items = new List<CefV8Value>();
        private CefV8Accessor _accessor;
        private CefV8Handler _handler;
        private string _name;
        private CefV8Context _context;
        private CefV8Exception _exception;

        private CefV8Value(Kind kind)
        {
            _kind = kind;
        }

        public static CefV8Value CreateUndefined() { return new CefV8Value(Kind.Undefined); }
        public static CefV8Value CreateNull() { return new CefV8Value(Kind.Null); }
        public static CefV8Value CreateBool(bool value) { return new CefV8Value(Kind.Bool) { _bool = value }; }
        public static CefV8Value CreateInt(int value) { return CreateDouble(value); }
        public static CefV8Value CreateUInt(uint value) { return CreateDouble(value); }
        public static CefV8Value CreateDouble(double value) { return new CefV8Value(Kind.Number) { _number = value }; }
        public static CefV8Value CreateString(string value) { return new CefV8Value(Kind.String) { _string = value ?? string.Empty }; }
        public static CefV8Value CreateObject(CefV8Accessor accessor) { return new CefV8Value(Kind.Object) { _accessor = accessor }; }

        public static CefV8Value CreateArray(int length)
        {
            var value = new CefV8Value(Kind.Array);
            for (int i = 0; i < length; i++)
            {
                value._items.Add(CreateUndefined());
            }
            return value;
        }

        /// <summary>
        /// The function keeps the context it was made in, used when it is called outside any context.
        /// </summary>
        public static CefV8Value CreateFunction(string name, CefV8Handler handler)
        {
            return new CefV8Value(Kind.Function) { _name = name, _handler = handler, _context = CefV8Context.GetCurrentContext() };
        }

        private bool IsIntegral(double min, double max)
        {
            return _kind == Kind.Number && _number == Math.Floor(_number) && _number >= min && _number <= max;
        }

        // As in V8, a number is also an int or uint when its value fits, and arrays and functions are objects.
        public bool IsUndefined { get { return _kind == Kind.Undefined; } }
        public bool IsNull { get { return _kind == Kind.Null; } }
        public bool IsBool { get { return _kind == Kind.Bool; } }
        public bool IsInt { get { return IsIntegral(int.MinValue, int.MaxValue); } }
        public bool IsUInt { get { return IsIntegral(0, uint.MaxValue); } }
        public bool IsDouble { get { return _kind == Kind.Number; } }
        public bool IsString { get { return _kind == Kind.String; } }
        public bool IsObject { get { return _kind >= Kind.Object; } }
        public bool IsArray { get { return _kind == Kind.Array; } }
        public bool IsFunction { get { return _kind == Kind.Function; } }
        public bool HasException { get { return _exception != null; } }

        public CefV8Exception GetException() { return _exception; }
        public bool GetBoolValue() { return _bool; }
        public int GetIntValue() { return (int)_number; }
        public uint GetUIntValue() { return (uint)_number; }
        public double GetDoubleValue() { return _number; }
        public string GetStringValue() { return _string; }
        public int GetArrayLength() { return _items.Count; }

        public bool HasValue(string key)
        {
            return _keys.Contains(key);
        }

        public bool HasValue(int index)
        {
            return index >= 0 && index < _items.Count;
        }

        public CefV8Value GetValue(string key)
        {
            if (!IsObject)
            {
                return null;
            }
            CefV8Value value;
            string exception;
            if (_accessed.Contains(key))
            {
                return _accessor.Get(key, this, out value, out exception) && value != null ? value : CreateUndefined();
            }
            return _props.TryGetValue(key, out value) ? value : CreateUndefined();
        }

        public CefV8Value GetValue(int index)
        {
            return !IsObject ? null : HasValue(index) ? _items[index] : CreateUndefined();
        }

        /// <summary>
        /// The attribute is ignored, so a ReadOnly property can still be overwritten and a DontEnum
        /// one still shows in GetKeys, unlike in V8.
        /// </summary>
        public bool SetValue(string key, CefV8Value value, CefV8PropertyAttribute attribute = CefV8PropertyAttribute.None)
        {
            if (!IsObject || value == null)
            {
                return false;
            }
            string exception;
            if (_accessed.Contains(key))
            {
                return _accessor.Set(key, this, value, out exception);
            }
            if (!_keys.Contains(key))
            {
                _keys.Add(key);
            }
            _props[key] = value;
            return true;
        }

        /// <summary>
        /// Registers a property whose reads and writes go to the object's accessor.
        /// </summary>
        public bool SetValue(string key, CefV8AccessControl settings, CefV8PropertyAttribute attribute = CefV8PropertyAttribute.None)
        {
            // As with the other overload, settings and attribute have no effect here, unlike in
            // V8.
            if (!IsObject || _accessor == null)
            {
                return false;
            }
            if (!_keys.Contains(key))
            {
                _keys.Add(key);
            }
            _props.Remove(key);
            _accessed.Add(key);
            return true;
        }

        public bool SetValue(int index, CefV8Value value)
        {
            if (!IsObject || index < 0 || value == null)
            {
                return false;
            }
            while (_items.Count <= index)
            {
                _items.Add(CreateUndefined());
            }
            _items[index] = value;
            return true;
        }

        public bool GetKeys(out string[] keys)
        {
            keys = Enumerable.Range(0, _items.Count).Select(i => i.ToString()).Concat(_keys).ToArray();
            return IsObject;
        }

        public CefV8Value ExecuteFunction(CefV8Value obj, CefV8Value[] arguments)
        {
            return ExecuteFunctionWithContext(CefV8Context.GetCurrentContext() ?? _context, obj, arguments);
        }

        /// <summary>
        /// Calls the function's handler with the context entered. A handler's exception text leaves
        /// the result null and the exception on this value; an unhandled call gives undefined.
        /// </summary>
        public CefV8Value ExecuteFunctionWithContext(CefV8Context context, CefV8Value obj, CefV8Value[] arguments)
        {
            if (!IsFunction)
            {
                return null;
            }
            _exception = null;
            CefV8Value returnValue = null;
            string exception = null;
            bool handled = false;
            if (context != null)
            {
                context.Enter();
            }
            try
            {
                var self = obj ?? (context != null ? context.GetGlobal() : CreateUndefined());
                handled = _handler != null && _handler.Execute(_name, self, arguments ?? new CefV8Value[0], out returnValue, out exception);
            }
            finally
            {
                if (context != null)
                {
                    context.Exit();
                }
            }
            if (!string.IsNullOrEmpty(exception))
            {
                _exception = new CefV8Exception("Uncaught " + exception, null, null, 0);
                return null;
            }
            return handled && returnValue != null ? returnValue : CreateUndefined();
        }

        internal static CefV8Value Parse(string json)
        {
            var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None };
            var value = FromJson(JToken.ReadFrom(reader));
            if (reader.Read())
            {
                throw new JsonReaderException("Unexpected token after the end of JSON input");
            }
            return value;
        }

        private static CefV8Value FromJson(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var o = CreateObject(null);
                    foreach (var p in (JObject)token)
                    {
                        o.SetValue(p.Key, FromJson(p.Value));
                    }
                    return o;
                case JTokenType.Array:
                    var a = CreateArray(0);
                    foreach (var item in token)
                    {
                        a.SetValue(a._items.Count, FromJson(item));
                    }
                    return a;
                case JTokenType.Integer:
                case JTokenType.Float:
                    return CreateDouble(token.Value<double>());
                case JTokenType.Boolean:
                    return CreateBool(token.Value<bool>());
                case JTokenType.String:
                    return CreateString(token.Value<string>());
                default:
                    return CreateNull();
            }
        }

        /// <summary>
        /// JSON.stringify's rules: undefined and functions are left out of objects, null in arrays,
        /// and give no text at the top.
        /// </summary>
        internal static JToken ToJson(CefV8Value v)
        {
            switch (v._kind)
            {
                case Kind.Undefined:
                case Kind.Function:
                    return null;
                case Kind.Null:
                    return JValue.CreateNull();
                case Kind.Bool:
                    return new JValue(v._bool);
                case Kind.String:
                    return new JValue(v._string);
                case Kind.Number:
                    var d = v._number;
                    if (double.IsNaN(d) || double.IsInfinity(d))
                    {
                        return JValue.CreateNull();
                    }
                    // Json.NET writes whole numbers from 1e15 up in exponent form, as 1E+15,
                    // whereas JSON.stringify writes plain digits up to 1e21.
                    return d == Math.Floor(d) && Math.Abs(d) < 1e15 ? new JValue((long)d) : new JValue(d);
                case Kind.Array:
                    return new JArray(v._items.Select(i => ToJson(i) ?? JValue.CreateNull()));
                default:
                    var o = new JObject();
                    foreach (var key in v._keys)
                    {
                        var t = ToJson(v.GetValue(key));
                        if (t != null)
                        {
                            o[key] = t;
                        }
                    }
                    return o;
            }
        }
    }

    /// <summary>
    /// The global JSON object's functions.
    /// </summary>
    internal sealed class JsonHandler : CefV8Handler
    {
        protected internal override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            var arg = arguments.Length > 0 ? arguments[0] : CefV8Value.CreateUndefined();
            if (name == "parse")
            {
                try
                {
                    // A non-string argument is parsed as the text undefined, so it always fails
                    // with a SyntaxError, whereas JavaScript's JSON.parse first converts it to a
                    // string, so that JSON.parse(5) gives 5.
                    returnValue = CefV8Value.Parse(arg.IsString ? arg.GetStringValue() : "undefined");
                }
                catch (JsonException ex)
                {
                    exception = "SyntaxError: " + ex.Message;
                }
                return true;
            }
            // Only the first argument is used, so a replacer or indent passed as the second or
            // third has no effect, unlike with JSON.stringify.
            var json = CefV8Value.ToJson(arg);
            returnValue = json == null ? CefV8Value.CreateUndefined() : CefV8Value.CreateString(json.ToString(Formatting.None));
            return true;
        }
    }
}
