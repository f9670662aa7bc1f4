/*
 * Mirrors the Win32 DEV_BROADCAST_HANDLE layout, whose fields must keep this order for marshaling,
 * and declares SetupAPI class-device query flags.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;
using Microsoft.Win32;
using System.Management;

namespace SystemDevices
{
    /// <summary>
    /// 设备状态变化的监听需要此数据
    /// </summary>
    public struct SP_BROADCAST_HANDLE
    {
        /// <summary>
        /// 大小
        /// </summary>
        public int dbch_size;

        /// <summary>
        /// 设备类型
        /// </summary>
        public int dbch_devicetype;

        public int dbch_reserved;

        public IntPtr dbch_handle;

        public IntPtr dbch_hdevnotify;

        /// <summary>
        /// GUID of a custom event, meaningful only for custom-event notifications.
        /// </summary>
        public Guid dbch_eventguid;

        public int dbch_nameoffset;

        public byte dbch_data;

        public byte dbch_data1;
    }
}

/// <summary>
/// Values are distinct bits, so they can be combined with OR.
/// </summary>
public enum DIGCF
{
    DIGCF_DEFAULT = 0x00000001,
    DIGCF_PRESENT = 0x00000002,
    DIGCF_ALLCLASSES = 0x00000004,
    DIGCF_PROFILE = 0x00000008,
    DIGCF_DEVICEINTERFACE = 0x00000010
}
