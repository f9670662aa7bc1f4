/*
 * Converts between .NET objects, JSON text and V8 values. The V8 side calls the page's own
 * JSON.parse and JSON.stringify, and Newtonsoft.Json handles the .NET side. Every path calls
 * GetCurrentContext, so callers must be running inside an entered V8 context. Each conversion
 * failure is reported by throwing a plain Exception.
 */
using System;
using Xilium.CefGlue;

namespace G.DeskCore.Common
{
    /// <summary>
    /// CefV8Value和其他类型的转换
    /// </summary>
    public static class CefV8ValueConvert
    {
        public static CefV8Value SerializeJson(string json)
        {
            var global = CefV8Context.GetCurrentContext().GetGlobal();
            var parseFunc = global.GetValue("JSON").GetValue("parse");
            // A null receiver means the function runs with no explicit this. Only object results
            // are accepted, so text such as 42 or "abc" reaches the throw below; arrays count as
            // objects.
            var result = parseFunc.ExecuteFunction(null, new[] { CefV8Value.CreateString(json) });
            if (result.IsObject)
                return result;
            throw new Exception("CefV8Value To Json Failed!");
        }

        public static string DeserializeJson(CefV8Value value)
        {
            // Strings, numbers and other non-object values are rejected before stringify is
            // called.
            if (!value.IsObject)
                throw new Exception("CefV8Value.IsObject is not true!");

            var global = CefV8Context.GetCurrentContext().GetGlobal();
            var stringifyFunc = global.GetValue("JSON").GetValue("stringify");
            var result = stringifyFunc.ExecuteFunction(null, new[] { value });
            if (result.IsString)
                return result.GetStringValue();

            throw new Exception("Json To CefV8Value Failed!");
        }

        public static CefV8Value SerializeObject (object value)
        {
            // A null input serializes to "null", which is not empty. JSON.parse then returns null,
            // which is not an object, so the call throws inside SerializeJson.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(value);
            if (string.IsNullOrEmpty(json))
                throw new Exception("CefV8Value To Object Failed!");

            return SerializeJson(json);
        }

        public static T DeserializeObject<T>(CefV8Value value)
        {
            // Round trip: the V8 object is turned into JSON text by stringify, then Newtonsoft
            // deserializes that text into T.
            var json = DeserializeJson(value);
            if (string.IsNullOrEmpty(json))
                throw new Exception("Object To CefV8Value Failed!");

            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
