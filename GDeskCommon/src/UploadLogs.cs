/*
 * One uploaded log entry: date and level copied as strings from a database row, type app or web,
 * and the message-bearing text in content.
 */
using Newtonsoft.Json;

namespace G.DeskCommon
{
    public class UploadLogs
    {
        public string date
        {
            get;
            set;
        }

        public string type
        {
            get;
            set;
        }

        public string level
        {
            get;
            set;
        }

        public string content
        {
            get;
            set;
        }

        public UploadLogs()
        {
        }
    }
}
