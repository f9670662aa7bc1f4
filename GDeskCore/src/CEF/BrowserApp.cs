/*
 * Configures the CEF application object. Before CEF parses any process's command line, it adds
 * switches to it. It also hands CEF one render-process handler and one browser-process handler;
 * each is created once per instance and returned unchanged on every request. The terminal type
 * given to the constructor is passed only to the render-process handler.
 */
using log4net;
using Xilium.CefGlue;
using System.Windows.Forms;


namespace G.DeskCore.CEF
{
    public class BrowserApp : CefApp
    {

        private readonly CefRenderProcessHandler _renderProcessHandler;
        private readonly CefBrowserProcessHandler _browserProcessHandler = new BrowserProcessHandler();
        /// <summary>
        /// Pos is only the initializer value, because the constructor always overwrites it with its
        /// argument.
        /// </summary>
        private readonly AppTerminalType _AT = AppTerminalType.Pos;

        public BrowserApp(AppTerminalType at)
        {
            _AT = at;
            // Must come after the assignment above, so the render handler gets the caller's
            // terminal type and not the Pos default.
            _renderProcessHandler = new BrowserRenderProcessHandler(_AT);
        }

        //在命令行处理之前被调用。
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            // Applied to every process type, since processType is never checked.
            commandLine.AppendSwitch("enable-media-stream");
            commandLine.AppendSwitch("touch-events=enabled");
            commandLine.AppendSwitch("high-dpi-support=1");
        }

        //返回此应用程序创建的对象的处理程序用于生成进程
        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return _renderProcessHandler;
        }

        //返回此应用程序创建的CefBrowserProcessHandler对象浏览器进程的默认行为。
        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return _browserProcessHandler;
        }

        protected override CefResourceBundleHandler GetResourceBundleHandler()
        {
            return base.GetResourceBundleHandler();
        }

        protected override void OnRegisterCustomSchemes(CefSchemeRegistrar registrar)
        {
            base.OnRegisterCustomSchemes(registrar);
        }
    }
}
