/*
 * Read-only pair of a V8 function and the V8 context it belongs to, both set once by the
 * constructor. They are kept together so a caller can run the function within that same context.
 */
using Xilium.CefGlue;

namespace G.DeskCore.Common
{
    /// <summary>
    /// 记录JS传递进来的回调函数，待异步通讯完成后调用该回调函数
    /// </summary>
    public class CefAsyncFunctionModel
    {
        private CefV8Value _appFunction;
        private CefV8Context _appContext;

        public CefAsyncFunctionModel(CefV8Context context, CefV8Value callbackFunction)
        {
            this._appContext = context;
            this._appFunction = callbackFunction;
        }

        public CefV8Value CallbackFunction
        {
            get { return this._appFunction; }
        }

        public CefV8Context CallbackContext
        {
            get { return this._appContext; }
        }
    }
}
