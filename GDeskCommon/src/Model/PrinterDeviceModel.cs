/*
 * Wraps one USB printer found during enumeration. It keeps the interface path, the WMI PnP entries
 * for its parent, own and child device nodes, and the VID and PID pulled from the path. Only the
 * constructor sets these; productName and manufacturer stay settable so they can be filled in
 * later.
 */
using G.DeskCommon.Api;
using System.Text.RegularExpressions;

namespace G.DeskCommon.Model
{
    public class PrinterDeviceModel
    {
        /// <summary>
        /// 设备ID
        /// </summary>
        public string DevicePath { get; private set; }

        /// <summary>
        /// 产品型号ID
        /// </summary>
        public string productName { get; set; }

        /// <summary>
        /// 产品厂商
        /// </summary>
        public string manufacturer { get; set; }

        /// <summary>
        /// 父级节点信息
        /// </summary>
        public Win32_PnPEntityModel ParentDeviceInfo { get; private set; }

        /// <summary>
        /// 当前节点信息
        /// </summary>
        public Win32_PnPEntityModel CurrentDeviceInfo { get; private set; }

        /// <summary>
        /// 子节点信息
        /// </summary>
        public Win32_PnPEntityModel ChildDeviceInfo { get; private set; }

        /// <summary>
        /// VID
        /// </summary>
        public string VID { get; private set; }

        /// <summary>
        /// PID
        /// </summary>
        public string PID { get; private set; }

        public PrinterDeviceModel(string currentDevicePath, Win32_PnPEntityModel parentDeviceInfo, Win32_PnPEntityModel currentDeviceInfo, Win32_PnPEntityModel childDeviceInfo)
        {
            DevicePath = currentDevicePath;
            // Takes the first case-insensitive match of four characters after "VID_" and after
            // "&PID_". A path containing "vid_1a2b&pid_3c4d" gives VID "1a2b" and PID "3c4d", with
            // the case kept. No match leaves both null.
            var mat = Regex.Match(currentDevicePath, @"VID_(?<vid>[0-9|A-F]{4})&PID_(?<pid>[0-9|A-F]{4})", RegexOptions.IgnoreCase);
            if (mat.Success)
            {
                VID = mat.Groups["vid"].Value;
                PID = mat.Groups["pid"].Value;
            }
            ChildDeviceInfo = childDeviceInfo;
            ParentDeviceInfo = parentDeviceInfo;
            CurrentDeviceInfo = currentDeviceInfo;
        }
    }
}
