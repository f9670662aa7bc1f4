/*
 * Receives a page's DOM document through Visit; the callback shown takes no action on it.
 */
using Xilium.CefGlue;

namespace G.DeskCore.CEF
{
    public class BrowserDomVisitor : CefDomVisitor
    {
        private readonly Control.WebBrowser _core;

        public BrowserDomVisitor(Control.WebBrowser core)
        {
            this._core = core;
        }
        protected override void Visit(CefDomDocument document)
        {
        }
    }
}
