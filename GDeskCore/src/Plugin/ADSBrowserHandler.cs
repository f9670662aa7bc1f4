using Xilium.CefGlue;
using G.DeskCore.Common;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `ads` extension: the ads page returns its generated print code, the main page registers
    /// the callback that receives it.
    /// </summary>
    public class ADSBrowserHandler : CefV8Handler
    {
        private CefAsyncFunctionModel _generatePrintCodeCallback;

        public Javascript Javascript { get; } = new Javascript("ads", "setGeneratedPrintCode", "registerGeneratePrintCode");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            if (name == "setGeneratedPrintCode")
            {
                // The result comes as an object or as its JSON text.
                var json = arguments[0].IsString ? arguments[0].GetStringValue() : CefV8ValueConvert.DeserializeJson(arguments[0]);
                CefProcessMessage message = CefProcessMessage.Create("ADS");
                message.Arguments.SetString(0, name);
                message.Arguments.SetString(1, json);
                CefV8Context.GetCurrentContext().GetBrowser().SendProcessMessage(CefProcessId.Browser, message);
            }
            else if (name == "registerGeneratePrintCode")
            {
                _generatePrintCodeCallback = new CefAsyncFunctionModel(CefV8Context.GetCurrentContext(), arguments[0]);
            }
            return true;
        }

        /// <summary>
        /// Runs in the renderer: calls the registered callback with the parsed result.
        /// </summary>
        public void OnGeneratePrintCode(string json)
        {
            if (_generatePrintCodeCallback == null)
            {
                return;
            }
            AsyncCall.Call(_generatePrintCodeCallback, () => new[] { CefV8ValueConvert.SerializeJson(json) });
        }
    }
}
