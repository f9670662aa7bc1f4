/*
 * Builds the page's right-click menu. When the "mode" app setting contains "debug", it adds
 * reload, reload-ignoring-cache and inspect-element items; otherwise it empties the menu. The
 * command handler then acts on those three ids.
 */
using System;
using Xilium.CefGlue;
using System.Configuration;
using System.Windows.Forms;
using System.IO;

namespace G.DeskCore.CEF
{
    public class BrowserContextMenuHandler : CefContextMenuHandler
    {
        private readonly Control.WebBrowser _core;

        /// <summary>
        /// Custom command ids matched in OnContextMenuCommand; they must stay distinct from the
        /// other ids in the menu.
        /// </summary>
        public const int MENU_ID_REVIEW_ELEMENTS = 26506;
        public const int MENU_ID_REFRESH = 26507;
        public const int MENU_ID_REFRESH_IGNORE_CACHE = 26508;

        public BrowserContextMenuHandler(Control.WebBrowser core)
        {
            _core = core;
        }

        protected override void OnBeforeContextMenu(CefBrowser browser, CefFrame frame, CefContextMenuParams state, CefMenuModel model)
        {
            // This is a substring match, so any mode value containing "debug", such as
            // "debug-local", enables the items. A missing setting takes the else branch.
            if (ConfigurationManager.AppSettings["mode"] != null && (ConfigurationManager.AppSettings["mode"].IndexOf("debug") > -1))
            {
                model.AddItem(BrowserContextMenuHandler.MENU_ID_REFRESH, "Reload");
                model.AddSeparator();
                model.AddItem(BrowserContextMenuHandler.MENU_ID_REFRESH_IGNORE_CACHE, "Reload and Ignore Cache");
                model.AddItem(BrowserContextMenuHandler.MENU_ID_REVIEW_ELEMENTS, "Inspect element");
            }
            else
                model.Clear();
        }

        protected override bool OnContextMenuCommand(CefBrowser browser, CefFrame frame, CefContextMenuParams state, int commandId, CefEventFlags eventFlags)
        {
            switch (commandId)
            {
                case MENU_ID_REVIEW_ELEMENTS:
                    var host = browser.GetHost();
                    var windowInfo = CefWindowInfo.Create();
                    // The DevTools window opens as a top-level popup with no parent and the title
                    // "DevTools".
                    windowInfo.SetAsPopup(IntPtr.Zero, "DevTools");
                    host.ShowDevTools(windowInfo, new DevToolsWebClient(), new CefBrowserSettings(), new CefPoint(0, 0));
                    break;
                case MENU_ID_REFRESH:
                    browser.Reload();
                    break;
                case MENU_ID_REFRESH_IGNORE_CACHE:
                    browser.ReloadIgnoreCache();
                    break;
            }
            // The base result is returned for every id, including the ones handled above.
            return base.OnContextMenuCommand(browser, frame, state, commandId, eventFlags);
        }
    }

    /// <summary>
    /// Client that overrides no handlers, so the DevTools window uses CEF's default behavior
    /// throughout.
    /// </summary>
    public class DevToolsWebClient : CefClient
    {
        public DevToolsWebClient()
        {
        }
    }
}
