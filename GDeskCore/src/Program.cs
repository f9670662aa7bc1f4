/*
 * Startup entry point for the desktop shell, run both as the main browser process and as each CEF
 * subprocess it spawns. The browser process validates the environment and takes a
 * per-terminal-type named mutex so only one instance runs. It then configures and initializes CEF,
 * whitelists cross-origin hosts, and runs ShellForm until it closes. POS terminals also start the
 * ads web server and window beforehand, and stop them afterwards. Exit codes: 0 for normal exit or
 * handing off to a running instance, 1 to 3 for load failures, 4 for a failed environment check,
 * or a subprocess's own code.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Configuration;
using System.Globalization;
using System.Runtime.InteropServices;
using G.DeskCommon;
using G.HttpServer;
using G.HttpServer.Ads;
using Xilium.CefGlue;
using G.DeskCore.CEF;

namespace G.DeskCore
{
    internal static class Program
    {
        // GUIDs for form/mutex
        private const string POS_MUTEX_GUID = "10D07B35-2CC0-4BB6-B9BF-FB4E80F615C6";
        private const string OFFICE_MUTEX_GUID = "4DAD9399-5B8A-483D-A946-2F27C19E1E0E";
        private const string TEST_MUTEX_GUID = "218D8F88-48EE-4090-A1B9-1F8411CDF1BD";
        private const string CLERK_MUTEX_GUID = "8C59787F-8FBC-4EF3-812E-EF4A7BB64F7F";

        /// <summary>
        /// CEF and WinForms both require the main thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)        
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Mutex m_singleton = null;

            //check environment is valid.
            try
            {
                // Runs before the subprocess test, so it executes in every process, including CEF
                // subprocesses.
                AppTerminal.Check();

                // Every CEF subprocess (renderer, gpu-process, utility, plugin...) carries --type=
                // and skips the browser process's checks.
                var arg = string.Join(" ", args);
                if (arg.IndexOf("--type=") == -1)
                {
                    if (!AppTerminal.EnvironmentalDetection())
                    {
                        return 4;
                    }

                    bool bnew;
                    // Each terminal type has its own mutex and window text; the Test mutex is the
                    // default.
                    string guid = TEST_MUTEX_GUID;
                    string maxFormText = string.Empty;
                    // If the terminal type matches none of the four branches, the Test mutex is
                    // kept and the window text stays empty.
                    IAppTerminalResource lang = AppTerminalLang.GetDisplayResource();
                    if (AppTerminal.CurrentType == AppTerminalType.Pos)
                    {
                        guid = POS_MUTEX_GUID;
                        maxFormText = lang.mPos;
                    }
                    else if (AppTerminal.CurrentType == AppTerminalType.Office)
                    {
                        guid = OFFICE_MUTEX_GUID;
                        maxFormText = lang.mOffice;
                    }
                    else if (AppTerminal.CurrentType == AppTerminalType.Clerk)
                    {
                        guid = CLERK_MUTEX_GUID;
                        maxFormText = lang.mClerk;
                    }
                    else if (AppTerminal.CurrentType == AppTerminalType.Test)
                    {
                        guid = TEST_MUTEX_GUID;
                        maxFormText = lang.mTest;
                    }

                    // The mutex is created already owned; if another instance holds it, bnew is
                    // false.
                    m_singleton = new Mutex(true, guid, out bnew);
                    if (!bnew)//max the form
                    {
                        // Tells the running instance to maximize its window, identified by the
                        // terminal-specific text, then exits with 0.
                        CommonClass.SendMessage2Form("maxScreen", maxFormText);

                        return 0;
                    }

                    // Only the browser process starts log uploading; subprocesses skip this whole
                    // block.
                    Logger.RunUploadWork();
                }

                //make sure cef is working.
                CefRuntime.Load();
            }
            catch (System.DllNotFoundException ex)
            {
                // A missing native library, such as the CEF binaries, exits with code 1.
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }
            catch (CefRuntimeException ex)
            {
                // Code 2 covers CEF runtime errors, such as a version mismatch reported by
                // CefRuntime.Load.
                MessageBox.Show(ex.Message, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 2;
            }
            catch (Exception ex)
            {
                // Code 3 covers any other startup failure, and includes the stack trace for
                // diagnosis.
                MessageBox.Show(ex.Message + ex.StackTrace, "Error!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 3;
            }


            Uri uri = null;
            try
            {
                // An unparsable StartUrl is swallowed and uri stays null, which selects the
                // fallback cache path below.
                uri = new Uri(AppTerminal.StartUrl);
            }
            catch
            {
            }

            // Fallback path repeats the type, e.g. Pos gives StartupPath\cachedb\Pos\Pos.
            string cachePath = string.Format("{0}\\cachedb\\{1}\\{2}",
                                    System.Windows.Forms.Application.StartupPath, AppTerminal.CurrentType, AppTerminal.CurrentType);
            if (uri != null)
            {
                cachePath =
                    string.Format("{0}\\cachedb\\{1}_{2}\\{3}", System.Windows.Forms.Application.StartupPath,
                                    uri.DnsSafeHost, uri.Port, AppTerminal.CurrentType);
            }


            // On Windows, CEF runs its own message-loop thread; elsewhere the loop is pumped from
            // Application.Idle below.
            CefSettings settings = new CefSettings
                                   {
                                       SingleProcess = false,
                                       MultiThreadedMessageLoop = (CefRuntime.Platform == CefRuntimePlatform.Windows),
                                       Locale = CultureInfo.CurrentCulture.Name,
                                       CachePath = cachePath,
                                       CommandLineArgsDisabled = false,
                                       PersistSessionCookies = true,
                                       NoSandbox = true,
                                       ProductVersion = "SelvobexWindows/45.0.2454.85",
                                       IgnoreCertificateErrors = false,
                                       LogSeverity = CefLogSeverity.Error
                                   };

            CefMainArgs mainArgs = new CefMainArgs(args);
            BrowserApp app = new BrowserApp(AppTerminal.CurrentType);
            // In the browser process this returns -1 and startup continues. In a CEF subprocess it
            // runs that process's work and returns its exit code, which Main passes back.
            int errorCode = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
            if (errorCode != -1)
            {
                return errorCode;
            }

            // Must come after ExecuteProcess, and only in the browser process.
            CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);

            // The final true allows subdomains of each listed origin as well.
            CefRuntime.AddCrossOriginWhitelistEntry("http://localhost", "http", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("https://localhost", "https", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("http://app.selvobex.com", "http", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("https://app.selvobex.com", "https", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("http://www.selvobex.com", "http", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("https://www.selvobex.com", "https", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("http://selvobex.com", "http", "", true);
            CefRuntime.AddCrossOriginWhitelistEntry("https://selvobex.com", "https", "", true);

            //tell local lan
            for (int i = 2; i < 255; i++)
            {
                string addr1 = string.Format("http://192.168.1.{0}", i);
                string addr2 = string.Format("https://192.168.1.{0}", i);
                CefRuntime.AddCrossOriginWhitelistEntry(addr1, "http", "", true);
                CefRuntime.AddCrossOriginWhitelistEntry(addr2, "https", "", true);
            }

            if (!settings.MultiThreadedMessageLoop)
            {
                // Only reached when MultiThreadedMessageLoop is false; CEF work then runs whenever
                // the WinForms queue goes idle.
                Application.Idle +=
                    (s, e) =>
                    {
                        CefRuntime.DoMessageLoopWork();
                    };
            }

            if (AppTerminal.CurrentType == AppTerminalType.Pos)
            {
                StartADS();
            }
            // Calls ResetSleepTimer(false) once a minute for the life of the process.
            new Thread(() =>
                        {
                            // A background thread, so this endless loop does not keep the process
                            // alive after the shell form closes.
                            Thread.CurrentThread.IsBackground = true;
                            for (; ; )
                            {
                                G.DeskCommon.SystemSleepManagement.ResetSleepTimer(false);

                                Thread.Sleep(1000 * 60);
                            }
                        }).Start();

            //在正式启动程序之前检查更新
            AppTerminal.CheckUpdate();

            ShellForm.BrowserHost = new ShellForm();
            // Blocks until the shell form closes; the cleanup below runs only after that.
            Application.Run(ShellForm.BrowserHost);

            if (AppTerminal.CurrentType == AppTerminalType.Pos)
            {
                StopADS();
                // POS shutdown also ends any processes named node.
                DeskCommon.CommonClass.CloseExe("node");
            }
            if (m_singleton != null)
            {
                // Keeps the mutex referenced until here so it is not collected while the app runs.
                // It is null in subprocesses.
                GC.KeepAlive(m_singleton);
            }
            // SingleProcess is set to false above, so Shutdown always runs here.
            if (!settings.SingleProcess)
            {
                CefRuntime.Shutdown();
            }

            return 0;
        }


       /// <summary>
       /// POS-only startup: opens firewall ports, starts the local web server, then shows the ads
       /// window.
       /// </summary>
       private static void StartADS()
        {
            try
            {
                var auxRuleName = "Selvobex Aux Device Service";
                // If the httpPort setting is absent, this throws. The catch logs a warning, no
                // later rules are added, and startup continues.
                var auxPort = ConfigurationManager.AppSettings["httpPort"].ToString();
                // Each service gets an inbound rule plus an outbound rule whose name ends in
                // (Out), all TCP.
                OSDevice.NetFwAddInRule(auxRuleName, auxPort, "TCP");
                OSDevice.NetFwAddOutRule(auxRuleName + "(Out)", auxPort, "TCP");

                var ldcRuleName = "Selvobex LDC Service";
                var ldcPort = "8877";
                OSDevice.NetFwAddInRule(ldcRuleName, ldcPort, "TCP");
                OSDevice.NetFwAddOutRule(ldcRuleName + "(Out)", ldcPort, "TCP");

                var protectionRuleName = "Selvobex LDC Protection";
                var protectionPort = "8878";
                OSDevice.NetFwAddInRule(protectionRuleName, protectionPort, "TCP");
                OSDevice.NetFwAddOutRule(protectionRuleName + "(Out)", protectionPort, "TCP");
            }
            catch (Exception ex) { Logger.Current.Warn(ex); }

			BRIVIRIOWebServer.Current.Start();

            AdsForm.BrowserHost = new AdsForm(AppTerminal.RootUrl.Substring(0, AppTerminal.RootUrl.LastIndexOf("/")) + "/ads/print/html-to-code.html");
            AdsForm.BrowserHost.Show();
        }

        /// <summary>
        /// Undoes StartADS after the shell form closes; AdsForm.BrowserHost must have been set by
        /// StartADS.
        /// </summary>
        private static void StopADS()
        {
            BRIVIRIOWebServer.Current.Stop();
            // CloseNotRestart, not a plain close, is used to shut the ads window down on exit.
            AdsForm.BrowserHost.CloseNotRestart();
        }
    }
}
