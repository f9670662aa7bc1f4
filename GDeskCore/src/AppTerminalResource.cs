/*
 * Three implementations of IAppTerminalResource that each return fixed display strings: simplified
 * Chinese, traditional Chinese and English. AppTerminalLang.GetDisplayResource picks one from the
 * parent of the current culture and builds a new instance on every call. Callers therefore read a
 * property by name without knowing the language. Every property is a getter with a literal, so the
 * classes hold no state and any instance can be shared or thrown away.
 */
using System.Windows.Forms;
using log4net;

namespace G.DeskCore
{
    /// <summary>
    /// Returned when the current culture's parent is named zh-CHS.
    /// </summary>
    public class AppTerminalResource_Zh_CHS: IAppTerminalResource
    {
        /// <summary>
        /// Display names for the Pos, Office, Clerk and Test terminal types that AppTerminal.Check
        /// chooses between.
        /// </summary>
        public string mPos { get { return "收银台"; } }
        public string mOffice { get { return "店铺管理"; } }
        public string mClerk { get { return "店员宝"; } }
        public string mTest { get { return "测试"; } }
        public string browser_title { get { return "门铺集极速浏览器"; } }
        public string dlForm_title { get { return "下载任务"; } }
        public string dlForm_url { get { return "网址:"; } }
        public string dlForm_local_path { get { return "下载到:"; } }
        public string tooltip_warning { get { return "警告"; } }
        
        /// <summary>
        /// The ed_ strings are the environment-check messages. ed_wmi_not_exist is shown when the
        /// Winmgmt service is missing or stopped.
        /// </summary>
        public string ed_wmi_not_exist { get { return "缺少Windows服务组件 Windows Management Instrumentation，导致软件无法使用，请联系软件供应商。"; } }
        public string ed_wmi_not_start { get { return "Windows服务组件 Windows Management Instrumentation未正常启动，导致软件无法使用，请联系软件供应商。"; } }
        /// <summary>
        /// Worded as a yes/no question because EnvironmentalDetection shows it in a YesNo dialog.
        /// The 1GB it names matches the byte limit that method checks.
        /// </summary>
        public string ed_disk_space_not_enough { get { return "硬盘剩余空间小于应用所需的硬盘空间（1GB），可能导致使用不正常，请清理硬盘。是否继续使用应用？"; } }
        public string ed_assembly_not_found { get { return "缺少.NET系统核心组件，可能导致使用不正常，请联系软件供应商。"; } }
    }


    /// <summary>
    /// Returned when the current culture's parent is named zh-CHT.
    /// </summary>
    public class AppTerminalResource_Zh_CHT : IAppTerminalResource
    {
        public string mPos { get { return "收銀臺"; } }
        public string mOffice { get { return "店鋪管理"; } }
        public string mClerk { get { return "店員寶"; } }
        public string mTest { get { return "測試"; } }
        public string browser_title { get { return "門鋪集極速瀏覽器"; } }
        public string dlForm_title { get { return "另存為"; } }
        public string dlForm_url { get { return "网址:"; } }
        public string dlForm_local_path { get { return "下载到:"; } }
        public string tooltip_warning { get { return "警告"; } }

        public string ed_wmi_not_exist { get { return "缺少Windows服務組件Windows Management Instrumentation，導致軟件無法使用，請聯繫軟体供應商。"; } }
        public string ed_wmi_not_start { get { return "缺少Windows服務組件Windows Management Instrumentation，導致軟件無法使用，請聯繫軟体供應商。"; } }
        public string ed_disk_space_not_enough { get { return "硬盤剩餘空間小於應用所需的硬盤空間（1GB），可能導致使用不正常，請清理硬盤。是否繼續使用應用？"; } }
        public string ed_assembly_not_found { get { return "缺少.NET系統核心組件，可能導致使用不正常，請聯繫軟体供應商。"; } }
    }


    /// <summary>
    /// The fallback for every culture whose parent is neither Chinese name. Its terminal names are
    /// the internal identifiers rather than translations.
    /// </summary>
    public class AppTerminalResource_EN : IAppTerminalResource
    {
        public string mPos { get { return "mPos"; } }
        public string mOffice { get { return "mOffice"; } }
        public string mClerk { get { return "mClerk"; } }
        public string mTest { get { return "mTest"; } }
        public string browser_title { get { return "selvobex speed broswer"; } }
        public string dlForm_title { get { return "download task"; } }
        public string dlForm_url { get { return "website:"; } }
        public string dlForm_local_path { get { return "downloaded to:"; } }
        /// <summary>
        /// Caption for the warning dialogs that EnvironmentalDetection shows.
        /// </summary>
        public string tooltip_warning { get { return "warn"; } }

        public string ed_wmi_not_exist { get { return "Missing Windows service component Windows Management Instrumentation, cause the software to use, contact your software vendor."; } }
        public string ed_wmi_not_start { get { return "Windows Management Instrumentation Windows Services component does not start, cause the software to use, contact your software vendor."; } }
        public string ed_disk_space_not_enough { get { return "Hard disk space is less than required for the application of hard disk space (1GB), may lead to abnormal use, please clean up your hard drive. Whether to continue using the application?"; } }
        public string ed_assembly_not_found { get { return "Missing .NET system core components, may lead to abnormal use, please contact the software vendor."; } }
    }
}
