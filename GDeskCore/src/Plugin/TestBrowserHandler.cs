using Xilium.CefGlue;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `test` extension: registered with no functions (nothing says what it exposes).
    /// </summary>
    public class TestBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("test");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            return false;
        }
    }
}
