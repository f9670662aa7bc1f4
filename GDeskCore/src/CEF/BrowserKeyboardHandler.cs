/*
 * Inspects key events before the page receives them, so Backspace can be swallowed outside
 * editable fields.
 */
using System;
using Xilium.CefGlue;

namespace G.DeskCore.CEF
{
    public class BrowserKeyboardHandler : CefKeyboardHandler
    {
        private readonly Control.WebBrowser _core;

        public BrowserKeyboardHandler(Control.WebBrowser core)
        {
            _core = core;
        }

        protected override bool OnPreKeyEvent(CefBrowser browser, CefKeyEvent keyEvent, IntPtr os_event, out bool isKeyboardShortcut)
        {
            // Character 8 is Backspace. Returning true marks it handled, so it never reaches the
            // page; inside editable fields it still passes through to delete text.
            if (keyEvent.Character == 8 && !keyEvent.FocusOnEditableField)
            {
                isKeyboardShortcut = false;
                return true;
            }
            return base.OnPreKeyEvent(browser, keyEvent, os_event, out isKeyboardShortcut);
        }
    }
}
