/*
 * Passes mScreen.show and mScreen.send from the page to the main window through
 * MessageProgress.SendMainForm. Show goes as mScreenShow with the URL in JSON, and send goes as
 * mScreenSend with a compact JSON object of name and data. Missing or wrong send data gives
 * AsyncCall's argument error instead.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xilium.CefGlue;
using G.DeskCore.Common;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `mScreen` extension: show(url) opens the second screens, send(name, data) from their
    /// page reaches ShellForm.ResolveScreenMessage.
    /// </summary>
    public class MScreenBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("mScreen", "show", "send");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] a, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            // Taken from the V8 context running this call, so the message leaves from the calling
            // page's browser.
            var browser = CefV8Context.GetCurrentContext().GetBrowser();
            try
            {
                if (name == "show")
                {
                    MessageProgress.SendMainForm(browser, "mScreenShow", JsonConvert.SerializeObject(new { url = AsyncCall.Str(a, 0) }));
                }
                else if (name == "send")
                {
                    // data: an object, or text passed on as it is
                    if (a.Length < 2 || !(a[1].IsObject || a[1].IsString))
                    {
                        throw new ArgumentException("data");
                    }
                    // Text stays a JSON string, so send('x', 'hi') sends {"name":"x","data":"hi"};
                    // an object goes through JSON and is parsed back, so it nests instead of being
                    // quoted.
                    var data = a[1].IsString ? new JValue(a[1].GetStringValue()) : JToken.Parse(CefV8ValueConvert.DeserializeJson(a[1]));
                    var args = new JObject { { "name", AsyncCall.Str(a, 0) }, { "data", data } };
                    MessageProgress.SendMainForm(browser, "mScreenSend", args.ToString(Formatting.None));
                }
                else
                {
                    return false;
                }
            }
            catch (ArgumentException)
            {
                returnValue = AsyncCall.ArgumentsError(null);
            }
            return true;
        }
    }
}
