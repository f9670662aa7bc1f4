using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using G.DeskCore;
using G.DeskCore.CEF;
using G.DeskCore.Control;
using Xilium.CefGlue;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GDeskCore.Tests
{
    /// <summary>
    /// Shared fixture: the CEF stand-in started once with the program's BrowserApp; a test plays the
    /// page by calling global.object.fn and pumps until its callback fires.
    /// </summary>
    public static class Support
    {
        private static bool _started;

        public static void Start()
        {
            if (_started)
            {
                return;
            }
            _started = true;
            CefRuntime.Load();
            CefRuntime.Initialize(new CefMainArgs(new string[0]), new CefSettings { NoSandbox = true }, new BrowserApp(AppTerminal.CurrentType), IntPtr.Zero);
        }

        /// <summary>
        /// A browser control created on url (the load ends before this returns).
        /// </summary>
        public static CefWebBrowser Open(string url)
        {
            Start();
            var control = new CefWebBrowser { StartUrl = url };
            control.CreateControl();
            return control;
        }

        /// <summary>
        /// The main window of the given terminal type on url, shown and its page loaded.
        /// </summary>
        public static ShellForm Shell(AppTerminalType type, string url)
        {
            Start();
            AppTerminal.CurrentType = type;
            AppTerminal.StartUrl = url;
            AppTerminal.IsLocal = false;
            var form = new ShellForm();
            form.Show();
            Pump(() => form.cefWebBrowser.WebBrowser.CefBrowser != null);
            return form;
        }

        /// <summary>
        /// Calls global.path (e.g. "device.printWifi") with strings, ints, bools, Fn or values.
        /// </summary>
        public static CefV8Value Call(CefBrowser browser, string path, params object[] args)
        {
            var context = browser.GetMainFrame().V8Context;
            context.Enter();
            try
            {
                var names = path.Split('.');
                var fn = names.Aggregate(context.GetGlobal(), (o, n) => o.GetValue(n));
                return fn.ExecuteFunction(null, args.Select(Value).ToArray());
            }
            finally
            {
                context.Exit();
            }
        }

        /// <summary>
        /// Calls global.path(args..., callback) and gives the callback's argument.
        /// </summary>
        public static CefV8Value Await(CefBrowser browser, string path, params object[] args)
        {
            var callback = new Fn();
            Call(browser, path, args.Concat(new object[] { callback }).ToArray());
            Pump(() => callback.Args != null);
            return callback.Args[0];
        }

        public static int Code(CefV8Value result)
        {
            return result.GetValue("code").GetIntValue();
        }

        /// <summary>
        /// Runs the window and CEF message loops until done (20 s at most).
        /// </summary>
        public static void Pump(Func<bool> done)
        {
            var end = DateTime.Now.AddSeconds(20);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                CefRuntime.DoMessageLoopWork();
                Thread.Sleep(5);
            }
        }

        private static CefV8Value Value(object a)
        {
            return a is CefV8Value v ? v : a is string s ? CefV8Value.CreateString(s) : a is int i ? CefV8Value.CreateInt(i)
                : a is bool b ? CefV8Value.CreateBool(b) : a is Fn f ? CefV8Value.CreateFunction("callback", f) : CefV8Value.CreateUndefined();
        }

        /// <summary>
        /// A page function: keeps its last arguments and counts its calls.
        /// </summary>
        public class Fn : CefV8Handler
        {
            public CefV8Value[] Args;
            public int Calls;

            protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
            {
                Args = arguments;
                Calls++;
                returnValue = null;
                exception = null;
                return true;
            }
        }
    }
}
