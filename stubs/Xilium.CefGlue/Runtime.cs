// Stand-in for the CEF browser engine (Xilium.CefGlue, not on any registry here): the runtime, its
// settings and its message loop. Single process: the app's render handler lives beside the browsers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Xilium.CefGlue
{
    public enum CefRuntimePlatform { Windows, Linux, MacOSX }
    public enum CefLogSeverity { Default = 0, Verbose = 1, Info = 2, Warning = 3, Error = 4, ErrorReport = 5, Disable = 99 }

    public class CefRuntimeException : Exception
    {
        public CefRuntimeException(string message)
            : base(message)
        {
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
            Args = args;
        }

        public string[] Args { get; private set; }
    }

    public sealed class CefSettings
    {
        public bool SingleProcess { get; set; }
        public bool NoSandbox { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool CommandLineArgsDisabled { get; set; }
        public string CachePath { get; set; }
        public bool PersistSessionCookies { get; set; }
        public string ProductVersion { get; set; }
        public string Locale { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
    }

    public sealed class CefCommandLine
    {
        private readonly List<string> _switches = new List<string>();

        internal CefCommandLine()
        {
        }

        public void AppendSwitch(string name)
        {
            _switches.Add(name);
        }
    }

    public static class CefRuntime
    {
        private static readonly ConcurrentQueue<Action> Work = new ConcurrentQueue<Action>();
        internal static readonly List<Tuple<string, string, CefV8Handler>> Extensions = new List<Tuple<string, string, CefV8Handler>>();
        internal static CefRenderProcessHandler RenderHandler;
        private static SynchronizationContext _pump;

        public static CefRuntimePlatform Platform
        {
            // Any platform other than Windows NT, macOS included, is reported as Linux here,
            // whereas CefGlue reports MacOSX on macOS.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? CefRuntimePlatform.Windows : CefRuntimePlatform.Linux; }
        }

        /// <summary>
        /// Nothing to load: the engine is this assembly.
        /// </summary>
        public static void Load()
        {
        }

        /// <summary>
        /// Every process is the browser process here.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            Extensions.Clear();
            if (!string.IsNullOrEmpty(settings.CachePath))
            {
                System.IO.Directory.CreateDirectory(settings.CachePath);
            }
            // The switches the app appends go to a command line that nothing reads, so unlike in
            // CEF they change nothing.
            application.OnBeforeCommandLineProcessing(string.Empty, new CefCommandLine());
            RenderHandler = application.GetRenderProcessHandler();
            if (RenderHandler != null)
            {
                RenderHandler.OnWebKitInitialized();
            }
            var browserHandler = application.GetBrowserProcessHandler();
            if (browserHandler != null)
            {
                browserHandler.OnContextInitialized();
            }
            if (settings.MultiThreadedMessageLoop)
            {
                // Unlike CEF, which runs its own message loop thread, this stub polls the work
                // queue every 10 ms on a background thread.
                new Thread(() =>
                {
                    for (; ; )
                    {
                        DoMessageLoopWork();
                        Thread.Sleep(10);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        public static void Shutdown()
        {
            RenderHandler = null;
            Extensions.Clear();
        }

        /// <summary>
        /// Runs the work queued so far (posted tasks, download steps); work queued meanwhile waits for
        /// the next call. The calling thread's loop is woken when work is queued later, as CEF's pump does.
        /// </summary>
        public static void DoMessageLoopWork()
        {
            _pump = SynchronizationContext.Current;
            Action work;
            for (int n = Work.Count; n > 0 && Work.TryDequeue(out work); n--)
            {
                work();
            }
        }

        /// <summary>
        /// The stand-in's pages make no cross-origin requests, so there is nothing to allow.
        /// </summary>
        public static bool AddCrossOriginWhitelistEntry(string sourceOrigin, string targetProtocol, string targetDomains, bool allowTargetSubdomains)
        {
            return true;
        }

        public static bool RegisterExtension(string extensionName, string javascriptCode, CefV8Handler handler)
        {
            lock (Extensions)
            {
                Extensions.Add(Tuple.Create(extensionName, javascriptCode, handler));
            }
            return true;
        }

        public static bool PostTask(CefThreadId threadId, CefTask task)
        {
            // The thread id is ignored: CEF runs the task on the named thread, while here it runs
            // on whichever thread next calls DoMessageLoopWork.
            Post(task.Execute);
            return true;
        }

        internal static void Post(Action work)
        {
            Work.Enqueue(work);
            var pump = _pump;
            if (pump != null)
            {
                pump.Post(_ => { }, null);
            }
        }
    }
}
