/*
 * Declares the terminal types and an interface of read-only string properties. The "AT"
 * render-process message casts an integer to AppTerminalType, so the explicit values 0 to 3 must
 * stay as they are.
 */
using System.ServiceProcess;
using G.DeskCommon;
using G.DeskCommon.Model;

namespace G.DeskCore
{
    public enum AppTerminalType
    {
        Test = 0,
        Pos = 1,
        Office = 2,
        Clerk = 3
    }

    /// <summary>
    /// Every member is a read-only string, so implementers only supply text and no behaviour.
    /// </summary>
    public interface IAppTerminalResource
    {
        string mPos { get; }
        string mOffice { get; }
        string mClerk { get; }
        string mTest { get; }
        string browser_title { get; }
        string dlForm_title { get; }
        string dlForm_url { get; }
        string dlForm_local_path { get; }
        string tooltip_warning { get; }
        string ed_wmi_not_exist { get; }
        string ed_wmi_not_start { get; }
        string ed_disk_space_not_enough { get; }
        string ed_assembly_not_found { get; }
    }
}
