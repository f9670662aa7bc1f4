/*
 * Copies one WMI desktop monitor record from a ManagementObject into public fields, one per
 * property, each read by name in the constructor. Value-type fields are nullable, so a property
 * the system leaves unset becomes null instead of failing the unboxing; strings and the capability
 * array become null the same way.
 */
using System;
using System.Management;


namespace G.DeskCommon.Model
{
    public class Win32_DesktopMonitor
    {
        public Nullable<UInt16> Availability;
        public Nullable<UInt32> Bandwidth;
        public string Caption;
        public Nullable<UInt32> ConfigManagerErrorCode;
        public Nullable<bool> ConfigManagerUserConfig;
        public string CreationClassName;
        public string Description;
        public string DeviceID;
        public Nullable<UInt16> DisplayType;
        public Nullable<bool> ErrorCleared;
        public string ErrorDescription;
        public Nullable<DateTime> InstallDate;
        public Nullable<bool> IsLocked;
        public Nullable<UInt32> LastErrorCode;
        public string MonitorManufacturer;
        public string MonitorType;
        public string Name;
        public Nullable<UInt32> PixelsPerXLogicalInch;
        public Nullable<UInt32> PixelsPerYLogicalInch;
        public string PNPDeviceID;
        public UInt16[] PowerManagementCapabilities;
        public Nullable<bool> PowerManagementSupported;
        public Nullable<UInt32> ScreenHeight;
        public Nullable<UInt32> ScreenWidth;
        public string Status;
        public Nullable<UInt16> StatusInfo;
        public string SystemCreationClassName;
        public string SystemName;

        /// <summary>
        /// The object must expose every property named here. Indexing a missing name throws
        /// ManagementException, and a value whose boxed type differs from the cast, such as a
        /// UInt32 read as UInt16, throws InvalidCastException.
        /// </summary>
        public Win32_DesktopMonitor(ManagementObject obj)
        {
            // Casting a boxed value to Nullable<T> gives null for a null property and the value
            // otherwise, so no line needs its own null check.
            Availability = ((Nullable<UInt16>)obj["Availability"]);
            Bandwidth = ((Nullable<UInt32>)obj["Bandwidth"]);
            Caption = ((string)obj["Caption"]);

            ConfigManagerErrorCode = ((Nullable<UInt32>)obj["ConfigManagerErrorCode"]);
            ConfigManagerUserConfig = ((Nullable<bool>)obj["ConfigManagerUserConfig"]);
            CreationClassName = ((string)obj["CreationClassName"]);
            Description = ((string)obj["Description"]);
            DeviceID = ((string)obj["DeviceID"]);

            DisplayType = ((Nullable<UInt16>)obj["DisplayType"]);
            ErrorCleared = ((Nullable<bool>)obj["ErrorCleared"]);
            ErrorDescription = ((string)obj["ErrorDescription"]);
            // InstallDate arrives as a DMTF datetime string, so it goes through
            // ManagementDateTimeConverter instead of a cast. A null property stays null because
            // the converter is then skipped.
            InstallDate = obj["InstallDate"] == null ? (Nullable<DateTime>)null : ManagementDateTimeConverter.ToDateTime((string)obj["InstallDate"]);
            IsLocked = ((Nullable<bool>)obj["IsLocked"]);

            LastErrorCode = ((Nullable<UInt32>)obj["LastErrorCode"]);
            MonitorManufacturer = ((string)obj["MonitorManufacturer"]);
            MonitorType = ((string)obj["MonitorType"]);
            Name = ((string)obj["Name"]);
            PixelsPerXLogicalInch = ((Nullable<UInt32>)obj["PixelsPerXLogicalInch"]);
            PixelsPerYLogicalInch = ((Nullable<UInt32>)obj["PixelsPerYLogicalInch"]);
            PNPDeviceID = ((string)obj["PNPDeviceID"]);
            // The array-valued property is cast straight to UInt16[], and a null property gives a
            // null array.
            PowerManagementCapabilities = ((UInt16[])obj["PowerManagementCapabilities"]);
            PowerManagementSupported = ((Nullable<bool>)obj["PowerManagementSupported"]);
            ScreenHeight = ((Nullable<UInt32>)obj["ScreenHeight"]);
            ScreenWidth = ((Nullable<UInt32>)obj["ScreenWidth"]);
            Status = ((string)obj["Status"]);
            StatusInfo = ((Nullable<UInt16>)obj["StatusInfo"]);
            SystemCreationClassName = ((string)obj["SystemCreationClassName"]);
            SystemName = ((string)obj["SystemName"]);
        }
    }
}
