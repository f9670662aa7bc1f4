/*
 * Works out which terminal this desktop process runs as and gets its environment ready. Check
 * reads the optional appBaseUrl setting and the command-line arguments, then fills the shared
 * static fields CurrentType, StartUrl, RootUrl and IsLocal, which stay at their defaults until it
 * runs. CheckUpdate starts a background thread that restores the updater executable from its .bak
 * copy when the two differ. EnvironmentalDetection requires the Winmgmt service to be running and
 * warns when less than 1 GiB is free, showing text from the resource set that AppTerminalLang
 * picks from the current culture.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;
using System.Globalization;
using G.DeskCommon;

namespace G.DeskCore
{
    /// <summary>
    /// 终端语言资源
    /// </summary>
    public static class AppTerminalLang
    {
        /// <summary>
        /// 主窗体国际化提示
        /// </summary>
        /// <returns></returns>
        public static IAppTerminalResource GetDisplayResource()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Only the parent culture's name is compared, so the culture must sit directly under
            // zh-CHS or zh-CHT; any other culture, including an invariant one, gets the English
            // strings.
            if (culture.Parent != null && culture.Parent.Name == "zh-CHS")
            {
                //简体中文
                return new AppTerminalResource_Zh_CHS();
            }
            else if (culture.Parent != null && culture.Parent.Name == "zh-CHT")
            {
                //繁体中文
                return new AppTerminalResource_Zh_CHT();
            }
            else
            {
                return new AppTerminalResource_EN();
            }
        }
    }

    /// <summary>
    /// 应用终端控制器
    /// </summary>
    public static class AppTerminal
    {
        /// <summary>
        /// Shared results of Check, readable from anywhere once Check has run; Check sets IsLocal
        /// to true but never back to false.
        /// </summary>
        public static AppTerminalType CurrentType = AppTerminalType.Test;
        public static string StartUrl = string.Empty;
        public static string RootUrl = string.Empty;
        public static bool IsLocal = false;

        /// <summary>
        /// 终端类型检查
        /// </summary>
        /// <returns></returns>
        public static AppTerminalType Check()
        {
            string prBaseUrl = "http://app.selvobex.com/local/";
            // An appBaseUrl entry in the application settings replaces the built-in base URL for
            // every terminal path built below.
            if (ConfigurationManager.AppSettings["appBaseUrl"] != null)
            {
                prBaseUrl = ConfigurationManager.AppSettings["appBaseUrl"];
            }

            // Every argument is scanned, including the executable path in the first slot, and each
            // matching argument overwrites the previous result, so the last one wins.
            var cmds = Environment.GetCommandLineArgs();
            foreach (var cmd in cmds)
            {
                // The value is everything after the marker: "--startup-url=x/pos" gives "x/pos".
                // The keyword tests run in order pos, office, clerk, so a URL containing both
                // "pos" and "office" becomes Pos.
                if (cmd.IndexOf("--startup-url=") > -1)
                {
                    StartUrl = cmd.Substring(cmd.IndexOf("--startup-url=") + "--startup-url=".Length, cmd.Length - cmd.IndexOf("--startup-url=") - "--startup-url=".Length);
                    if (StartUrl.IndexOf("pos") > -1)
                    {
                        CurrentType = AppTerminalType.Pos;
                        StartUrl = prBaseUrl + "/pos/index.html";
                    }
                    else if (StartUrl.IndexOf("office") > -1)
                    {
                        CurrentType = AppTerminalType.Office;
                        StartUrl = prBaseUrl + "/office/index.html";
                    }
                    else if (StartUrl.IndexOf("clerk") > -1)
                    {
                        CurrentType = AppTerminalType.Clerk;
                        StartUrl = prBaseUrl + "/clerk/index.html";
                    }
                    else
                    {
                        // An unrecognised startup URL is kept unchanged as StartUrl, and only the
                        // type falls back to Test.
                        CurrentType = AppTerminalType.Test;
                    }
                }
                else if (cmd.IndexOf("--app=") > -1)
                {
                    var appValue = cmd.Substring(cmd.IndexOf("--app=") + "--app=".Length, cmd.Length - cmd.IndexOf("--app=") - "--app=".Length);
                    // For "--app=mpos" the value is "mpos", which selects Pos and sets StartUrl to
                    // the base URL plus "/pos/index.html". Any other value selects Test but leaves
                    // StartUrl as it was.
                    if (appValue.IndexOf("mpos") > -1)
                    {
                        CurrentType = AppTerminalType.Pos;
                        StartUrl = prBaseUrl + "/pos/index.html";
                    }
                    else if (appValue.IndexOf("moffice") > -1)
                    {
                        CurrentType = AppTerminalType.Office;
                        StartUrl = prBaseUrl + "/office/index.html";
                    }
                    else if (appValue.IndexOf("mclerk") > -1)
                    {
                        CurrentType = AppTerminalType.Clerk;
                        StartUrl = prBaseUrl + "/clerk/index.html";
                    }
                    else
                    {
                        CurrentType = AppTerminalType.Test;
                    }
                }
            }
            // RootUrl is StartUrl cut at its last '/': "…/local//pos/index.html" gives
            // "…/local//pos". It is local when it contains "/local/".
            if (!string.IsNullOrEmpty(StartUrl))
            {
                // A start URL with no '/' has no folder, so RootUrl is empty.
                RootUrl = StartUrl.Substring(0, Math.Max(StartUrl.LastIndexOf("/"), 0));
                if (RootUrl.IndexOf("/local/") > -1)
                {
                    IsLocal = true;
                }
            }
            return CurrentType;
        }

        /// <summary>
        /// 更新检查
        /// </summary>
        public static void CheckUpdate()
        {
            // The worker runs on its own thread so the caller is never blocked by the polling or
            // file copy, and its errors are only logged.
            var prWorkThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;

                string updateFilePath = "mwinupdater.exe";
                string updateBakFilePath = "mwinupdater.exe.bak";

                // Both files are relative names, resolved against the current directory. The cheap
                // length comparison comes first, so equal-sized files are never hashed.
                if (File.Exists(updateFilePath) && File.Exists(updateBakFilePath))
                {
                    FileInfo fileInfo = new FileInfo(updateFilePath);
                    FileInfo fileBakInfo = new FileInfo(updateBakFilePath);
                    if (fileInfo.Length != fileBakInfo.Length)
                    {
                        // Polls once a second for as long as CommonClass.IfExist reports a process
                        // by the updater's name, so the executable is only hashed after that check
                        // fails.
                        while (true)
                        {
                            if (!CommonClass.IfExist("mwinupdater"))
                            {
                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                        }

                        string md5File = CommonClass.GetMD5HashFromFile(updateFilePath);
                        string md5BakFile = CommonClass.GetMD5HashFromFile(updateBakFilePath);
                        // Files of different length can still hash alike, in which case nothing is
                        // replaced.
                        if (md5File != md5BakFile)
                        {
                            try
                            {
                                // The process is closed and given a second before the copy so the
                                // executable file can be overwritten. TempFolder under the current
                                // directory is deleted recursively first.
                                CommonClass.CloseExe("mwinupdater");
                                System.Threading.Thread.Sleep(1000);
                                string updateTmpFolder = Environment.CurrentDirectory + "\\TempFolder";
                                if (Directory.Exists(updateTmpFolder))
                                {
                                    DirectoryInfo dirInfo = new DirectoryInfo(updateTmpFolder);
                                    dirInfo.Delete(true);
                                }
                                // The .bak copy overwrites the updater; any failure in this block
                                // is logged and the thread ends without retrying.
                                File.Copy(updateBakFilePath, updateFilePath, true);
                            }
                            catch (Exception ex)
                            {
                                Logger.Current.Error(ex);
                            }
                        }
                    }
                }
            }));
            prWorkThread.Start();
        }

        /// <summary>
        /// 环境检测
        /// </summary>
        /// <returns></returns>
        public static bool EnvironmentalDetection()
        {
            IAppTerminalResource res = AppTerminalLang.GetDisplayResource();

            //wmi检测
            string wmi = "Winmgmt";
            ServiceController[] services = ServiceController.GetServices();
            bool wmiStatus = false;
            bool wmiExist = false;
            // Service names are matched case-insensitively. The loop stops early only at a running
            // match, so an installed but stopped service leaves wmiStatus false.
            for (int i = 0; i < services.Length; i++)
            {
                if (services[i].ServiceName.ToUpper().Equals(wmi.ToUpper()))
                {
                    wmiExist = true;
                    if (services[i].Status == ServiceControllerStatus.Running)
                    {
                        wmiStatus = true;
                        break;
                    }
                }
            }
            if (!wmiExist || (wmiExist && !wmiStatus))
            {
                // A missing or stopped service both show the same message and fail the check.
                MessageBox.Show(res.ed_wmi_not_exist, res.tooltip_warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            //硬盘剩余空间检测
            long dSpaceNeed = 1024 * 1024 * 1024;
            // The limit is 1024³ = 1,073,741,824 bytes. The drive is the first character of the
            // running module's path, e.g. "C" for "C:\…\app.exe".
            if (OSDevice.GetHardDiskFreeSpace(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName.Substring(0, 1)) < dSpaceNeed)
            {
                // Low disk space only warns: answering Yes lets startup continue, and only No
                // fails the check.
                if (MessageBox.Show(res.ed_disk_space_not_enough, res.tooltip_warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
