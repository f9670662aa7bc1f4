/*
 * Handles hide by sending a splashHide message with no arguments from the calling page's browser
 * to the main window; any other name returns false, so CEF treats it as unhandled.
 */
using Xilium.CefGlue;
using G.DeskCore.Common;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// `navigator.splashscreen.hide()` hides the window's splash.
    /// </summary>
    public class NavigatorBrowserHandler : CefV8Handler
    {
        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            if (name != "hide")
            {
                return false;
            }
            MessageProgress.SendMainForm(CefV8Context.GetCurrentContext().GetBrowser(), "splashHide");
            return true;
        }
    }
}
