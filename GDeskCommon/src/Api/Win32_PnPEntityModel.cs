using System.Management;

namespace G.DeskCommon.Api
{
    /// <summary>
    /// The WMI Win32_PnPEntity properties kept for a USB printer node.
    /// </summary>
    public class Win32_PnPEntityModel
    {
        public string DeviceID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Manufacturer { get; set; }

        public Win32_PnPEntityModel(ManagementBaseObject obj)
        {
            DeviceID = (string)obj["DeviceID"];
            Name = (string)obj["Name"];
            Description = (string)obj["Description"];
            Manufacturer = (string)obj["Manufacturer"];
        }
    }
}
