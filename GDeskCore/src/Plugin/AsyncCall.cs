using System;
using System.Threading;
using Xilium.CefGlue;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCore.Common;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// Runs a call off the page's thread and answers the page's callback on the renderer with
    /// {code, ...}.
    /// </summary>
    internal class AsyncCall : CefTask
    {
        private readonly CefAsyncFunctionModel _callback;
        private readonly object _result;

        private AsyncCall(CefAsyncFunctionModel callback, object result)
        {
            _callback = callback;
            _result = result;
        }

        /// <summary>
        /// A throwing call (e.g. a missing Windows DLL) is logged and answered with unknownError.
        /// </summary>
        public static void Run(CefV8Value callback, int unknownError, Func<object> work)
        {
            if (callback == null)
            {
                throw new ArgumentException("callback");
            }
            var model = new CefAsyncFunctionModel(CefV8Context.GetCurrentContext(), callback);
            new Thread(() =>
            {
                object result;
                try
                {
                    result = work();
                }
                catch (Exception ex)
                {
                    Logger.Current.Error(ex);
                    result = new { code = unknownError };
                }
                CefRuntime.PostTask(CefThreadId.Renderer, new AsyncCall(model, result));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// A missing or wrong argument: 301 at once, through the callback when one was given, else
        /// as the return value.
        /// </summary>
        public static CefV8Value ArgumentsError(CefV8Value callback)
        {
            var value = CefV8ValueConvert.SerializeObject(new { code = ApiStatusCode.ArgumentsError });
            if (callback == null)
            {
                return value;
            }
            callback.ExecuteFunction(null, new[] { value });
            return null;
        }

        public static CefV8Value Callback(CefV8Value[] arguments)
        {
            return arguments.Length > 0 && arguments[arguments.Length - 1].IsFunction ? arguments[arguments.Length - 1] : null;
        }

        public static string Str(CefV8Value[] arguments, int i)
        {
            if (i < arguments.Length && arguments[i].IsString)
            {
                return arguments[i].GetStringValue();
            }
            throw new ArgumentException("argument " + i);
        }

        public static int Int(CefV8Value[] arguments, int i)
        {
            if (i < arguments.Length && arguments[i].IsInt)
            {
                return arguments[i].GetIntValue();
            }
            throw new ArgumentException("argument " + i);
        }

        public static bool Bool(CefV8Value[] arguments, int i)
        {
            if (i < arguments.Length && arguments[i].IsBool)
            {
                return arguments[i].GetBoolValue();
            }
            throw new ArgumentException("argument " + i);
        }

        /// <summary>
        /// Print content arrives as base64 text.
        /// </summary>
        public static byte[] Bytes(CefV8Value[] arguments, int i)
        {
            try
            {
                return Convert.FromBase64String(Str(arguments, i));
            }
            catch (FormatException)
            {
                throw new ArgumentException("argument " + i);
            }
        }

        protected override void Execute()
        {
            Call(_callback, () => new[] { CefV8ValueConvert.SerializeObject(_result) });
        }

        /// <summary>
        /// Calls a saved page function inside its own context; args are built in that context.
        /// </summary>
        public static void Call(CefAsyncFunctionModel handler, Func<CefV8Value[]> args)
        {
            handler.CallbackContext.Enter();
            try
            {
                handler.CallbackFunction.ExecuteFunction(null, args());
            }
            finally
            {
                handler.CallbackContext.Exit();
            }
        }
    }
}
