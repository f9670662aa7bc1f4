/*
 * Answers ldc.getDeviceInfo() from the page with an object serialized by CefV8ValueConvert:
 * computer model, network card MAC as device id, computer type, Windows as platform, OS name and
 * version, the application's product name and the version app setting.
 */
using System.Configuration;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.DeskCore.Common;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `ldc` extension: getDeviceInfo() gives this device's description.
    /// </summary>
    public class LDCBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("ldc", "getDeviceInfo");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] arguments, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            // Any other name returns false, which tells CEF the call was not handled here.
            if (name != "getDeviceInfo")
            {
                return false;
            }
            var info = new OSDeviceInfoModel
            {
                hardware = OSDevice.GetComputerModel(),
                deviceId = OSDevice.GetNetCardMAC(),
                deviceType = OSDevice.GetComputerType(),
                platform = "Windows",
                appShell = Application.ProductName,
                ldcVersion = ConfigurationManager.AppSettings["version"]
            };
            // GetOperatingSystem fills both strings by ref; if it leaves one alone, the model gets
            // an empty string rather than null.
            string os = string.Empty, version = string.Empty;
            OSDevice.GetOperatingSystem(ref os, ref version);
            info.os = os;
            info.platformVersion = version;
            returnValue = CefV8ValueConvert.SerializeObject(info);
            return true;
        }
    }
}
