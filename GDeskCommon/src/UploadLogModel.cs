/*
 * Top-level JSON body of one upload: the device description plus the array of log entries.
 */
using Newtonsoft.Json;

namespace G.DeskCommon
{
    public class UploadLogModel
    {
        public UploadDeviceInfoModel deviceInfo
        {
            get;
            set;
        }

        public UploadLogs[] logs
        {
            get;
            set;
        }

        public UploadLogModel()
        {
        }
    }
}
