/*
 * Packages a command into a CEF process message and sends it either to the browser process as
 * "MainForm" or to the renderer under any name. Each method returns true once it has sent, without
 * checking whether the send succeeded.
 */
using log4net;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCommon;

namespace G.DeskCore.Common
{
    public static class MessageProgress
    {
        //发送消息到主进程
        public static bool SendMainForm(CefBrowser browser, string cmd, string args)
        {
            var message = CefProcessMessage.Create("MainForm");
            message.Arguments.SetString(0, cmd);
            // This layout must match BrowserClient.OnProcessMessageReceived: index 0 holds the
            // command and index 1 holds the JSON text.
            message.Arguments.SetString(1, args);

            browser.SendProcessMessage(CefProcessId.Browser, message);
            return true;
        }

        //发送消息到主进程
        public static bool SendMainForm(CefBrowser browser, string cmd)
        {
            // Empty args makes the receiving side forward the command with null parameters.
            return SendMainForm(browser, cmd, string.Empty);
        }

        //发送消息到渲染进程
        public static bool SendBrowser(CefBrowser browser, string messageName, string data)
        {
            var message = CefProcessMessage.Create(messageName);
            message.Arguments.SetString(0, data);

            browser.SendProcessMessage(CefProcessId.Renderer, message);
            return true;
        }

    }
}
