/*
 * Gives the page synchronous access to the clipboard's text. Each call runs the Windows Forms
 * Clipboard operation on a short-lived STA thread and waits for it to finish. An argument error,
 * including empty text, is returned as the 301 object. Any other error is logged and thrown into
 * the page as a JavaScript exception.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCommon;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `clipboard` extension: getText() and setText(text).
    /// </summary>
    public class ClipboardBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("clipboard", "getText", "setText");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] a, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            try
            {
                if (name == "getText")
                {
                    string text = null;
                    // The lambda writes the captured local, and the Join in OnSta ensures it is
                    // set before it is read.
                    OnSta(() => text = Clipboard.GetText());
                    returnValue = CefV8Value.CreateString(text);
                }
                else if (name == "setText")
                {
                    // A missing or non-string argument throws ArgumentException, which the catch
                    // below answers with 301.
                    var text = AsyncCall.Str(a, 0);
                    OnSta(() => Clipboard.SetText(text));
                }
                else
                {
                    // Returning false reports the name as not handled by this handler.
                    return false;
                }
            }
            catch (ArgumentException)
            {
                // also setText('') (Clipboard.SetText refuses empty text)
                returnValue = AsyncCall.ArgumentsError(null);
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                // A non-null exception string is raised in the page as a JavaScript error.
                exception = ex.Message;
            }
            return true;
        }

        /// <summary>
        /// The clipboard needs a single-threaded apartment; an error is thrown on the caller's
        /// thread.
        /// </summary>
        private static void OnSta(Action work)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Blocks the page's call until the clipboard work has finished.
            thread.Join();
            if (error != null)
            {
                // Rethrown on the calling thread so the catch blocks in Execute handle it.
                throw error;
            }
        }
    }
}
