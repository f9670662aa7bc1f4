/*
 * Both Get and Set report the access as not handled and supply no value or exception, for every
 * property name alike, so the accessor itself changes nothing.
 */
using Xilium.CefGlue;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// Accessor of `navigator.splashscreen`: plain properties, nothing intercepted.
    /// </summary>
    public class NavigatorAccessor : CefV8Accessor
    {
        protected override bool Get(string name, CefV8Value obj, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            return false;
        }

        protected override bool Set(string name, CefV8Value obj, CefV8Value value, out string exception)
        {
            exception = null;
            return false;
        }
    }
}
