/*
 * Device description sent once in each upload body as deviceInfo; buildingData fills it from
 * machine lookups, the version app setting and setup data. Property names are serialized as
 * written, so renaming one changes the JSON field name the server receives.
 */
using Newtonsoft.Json;

namespace G.DeskCommon
{
    public class UploadDeviceInfoModel
    {
        public string hardware
        {
            get;
            set;
        }

        public string deviceType
        {
            get;
            set;
        }

        public string deviceId
        {
            get;
            set;
        }

        public string platform
        {
            get;
            set;
        }

        public string platformVersion
        {
            get;
            set;
        }

        public string os
        {
            get;
            set;
        }

        public string appShell
        {
            get;
            set;
        }

        public string mPosWebVersion
        {
            get;
            set;
        }

        public string mOfficeWebVersion
        {
            get;
            set;
        }

        public UploadDeviceInfoModel()
        {
        }
    }
}
