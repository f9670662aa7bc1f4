using System.Runtime.InteropServices;

namespace G.DeskCommon
{
    public static class INIFile
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        public static bool WriteIniKeys(string section, string key, string value, string path)
        {
            return WritePrivateProfileString(section, key, value, path);
        }
    }
}
