using Xilium.CefGlue;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `cameraScanner` extension: registered with no functions (nothing says what it exposes).
    /// </summary>
    public class CameraScannerBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("cameraScanner");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            return false;
        }
    }
}
