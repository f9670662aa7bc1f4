/*
 * Browser-process hooks for child-process launch, context initialization and render-thread
 * creation. Each override passes straight through to CEF's base behavior unchanged.
 */
using Xilium.CefGlue;
using G.DeskCommon;

namespace G.DeskCore.CEF
{
    public class BrowserProcessHandler : CefBrowserProcessHandler
    {

        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            base.OnBeforeChildProcessLaunch(commandLine);
        }

        protected override void OnContextInitialized()
        {
            base.OnContextInitialized();
        }

        protected override void OnRenderProcessThreadCreated(CefListValue extraInfo)
        {
            base.OnRenderProcessThreadCreated(extraInfo);
        }
    }
}
