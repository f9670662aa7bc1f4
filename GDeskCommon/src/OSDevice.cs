using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace G.DeskCommon
{
    /// <summary>
    /// Facts about this computer, the firewall rules and the on-screen keyboard.
    /// </summary>
    public static class OSDevice
    {
        /// <summary>
        /// Indexed by the PCSystemType value. A value past the last entry, or a negative one, falls
        /// back to the number as text in GetComputerType.
        /// </summary>
        private static readonly string[] _pcSystemTypes = { "Unspecified", "Desktop", "Mobile", "Workstation", "Enterprise Server", "SOHO Server", "Appliance PC", "Performance Server" };

        /// <summary>
        /// Free bytes on the drive named by its letter ("C") or root ("/").
        /// </summary>
        public static long GetHardDiskFreeSpace(string driveLetter)
        {
            // DriveInfo throws ArgumentException for a name that is not a drive letter or root.
            // The figure respects the current user's disk quota.
            return new DriveInfo(driveLetter).AvailableFreeSpace;
        }

        public static string GetComputerModel()
        {
            // Convert.ToString(null) returns an empty string, so a failed or empty query gives ""
            // rather than null.
            return Convert.ToString(WmiValue("SELECT Model FROM Win32_ComputerSystem", "Model"));
        }

        public static string GetComputerType()
        {
            object type = WmiValue("SELECT PCSystemType FROM Win32_ComputerSystem", "PCSystemType");
            // For example, PCSystemType 2 gives "Mobile" and 8 gives "8".
            return type == null ? string.Empty : _pcSystemTypes.ElementAtOrDefault(Convert.ToInt32(type)) ?? type.ToString();
        }

        /// <summary>
        /// MAC of the first running non-loopback adapter, as "00:1A:2B:3C:4D:5E", or empty.
        /// </summary>
        public static string GetNetCardMAC()
        {
            try
            {
                NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.OperationalStatus == OperationalStatus.Up && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
                // The six-byte filter above skips adapters whose address is empty or of another
                // length.
                return nic == null ? string.Empty : string.Join(":", nic.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
            }
            catch (Exception ex)
            {
                Logger.Current.Warn(ex);
                return string.Empty;
            }
        }

        public static void GetOperatingSystem(ref string os, ref string version)
        {
            os = Environment.OSVersion.VersionString;
            version = Environment.OSVersion.Version.ToString();
        }

        public static void NetFwAddInRule(string name, string port, string protocol)
        {
            NetFwAddRule(name, port, protocol, "in");
        }

        public static void NetFwAddOutRule(string name, string port, string protocol)
        {
            NetFwAddRule(name, port, protocol, "out");
        }

        private static void NetFwAddRule(string name, string port, string protocol, string dir)
        {
            RunHidden("netsh", "advfirewall firewall add rule name=\"" + name + "\" dir=" + dir + " action=allow protocol=" + protocol + " localport=" + port);
        }

        public static bool IsEnabledMScreen()
        {
            // True with two or more attached displays.
            return Screen.AllScreens.Length > 1;
        }

        public static int KeyBoardCount()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT DeviceID FROM Win32_Keyboard"))
                {
                    // Reading Count runs the query. Any failure is logged and reported as 0
                    // keyboards.
                    return searcher.Get().Count;
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Warn(ex);
                return 0;
            }
        }

        /// <summary>
        /// Starts FreeVK.exe from the current folder when present, else the system osk; an
        /// already running keyboard is left as it is.
        /// </summary>
        public static void OpenKeyboard()
        {
            string keyboard = File.Exists("FreeVK.exe") ? "FreeVK" : "osk";
            // The process name is passed without ".exe", and the suffix is added only when
            // starting it.
            if (!CommonClass.IfExist(keyboard))
            {
                Process.Start(keyboard + ".exe");
            }
        }

        public static void CloseKeyboard()
        {
            CommonClass.CloseExe("FreeVK");
            CommonClass.CloseExe("osk");
        }

        private static void RunHidden(string fileName, string arguments)
        {
            // UseShellExecute must be false for CreateNoWindow to take effect. Waiting for exit
            // means the rule has been added by the time the call returns.
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
            }
        }

        private static object WmiValue(string query, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
                {
                    foreach (ManagementBaseObject obj in searcher.Get())
                    {
                        // Only the first result is used. An empty result set or a WMI failure
                        // gives null.
                        return obj[property];
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Warn(ex);
            }
            return null;
        }
    }
}
