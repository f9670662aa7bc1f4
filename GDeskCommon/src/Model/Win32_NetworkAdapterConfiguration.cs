/*
 * Plain settable container for network adapter settings; IPAddress is an array, so one adapter can
 * carry several addresses.
 */
namespace G.DeskCommon.Model
{
    public class Win32_NetworkAdapterConfiguration
    {
        public string MACAddress { get; set; }
        public string SettingID { get; set; }
        public string Caption { get; set; }
        public bool IPEnabled { get; set; }
        public string[] IPAddress { get; set; }
    }
}
