using System;
using System.Runtime.InteropServices;

namespace G.DeskCommon
{
    /// <summary>
    /// Keeps the machine awake by resetting the system idle timer.
    /// </summary>
    public static class SystemSleepManagement
    {
        private const uint ES_SYSTEM_REQUIRED = 0x1;
        private const uint ES_DISPLAY_REQUIRED = 0x2;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// One reset of the idle timer; with includeDisplay the display timer is reset as well.
        /// </summary>
        public static void ResetSleepTimer(bool includeDisplay)
        {
            try
            {
                if (SetThreadExecutionState(ES_SYSTEM_REQUIRED | (includeDisplay ? ES_DISPLAY_REQUIRED : 0)) == 0)
                {
                    Logger.Current.Error("SetThreadExecutionState failed");
                }
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
            }
        }
    }
}
