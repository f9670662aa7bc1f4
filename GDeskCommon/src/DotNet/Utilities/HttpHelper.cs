using System.IO;
using System.Net;
using System.Text;

namespace DotNet.Utilities
{
    /// <summary>
    /// Sends one request through HttpWebRequest and gives back the answer's status.
    /// </summary>
    public class HttpHelper
    {
        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(item.URL);
            request.Method = item.Method.ToUpper();
            request.Timeout = item.Timeout;
            request.ReadWriteTimeout = item.ReadWriteTimeout;
            request.UserAgent = item.UserAgent;
            request.ContentType = item.ContentType;
            request.ServicePoint.Expect100Continue = item.Expect100Continue;
            if (item.Header != null)
            {
                request.Headers.Add(item.Header);
            }
            try
            {
                if (item.PostDataType == PostDataType.Byte && item.PostdataByte != null)
                {
                    request.ContentLength = item.PostdataByte.Length;
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(item.PostdataByte, 0, item.PostdataByte.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    result.StatusCode = response.StatusCode;
                }
            }
            catch (WebException ex)
            {
                // An error status still is an answer; no response (refused, timeout) leaves 0.
                if (ex.Response is HttpWebResponse response)
                {
                    result.StatusCode = response.StatusCode;
                    response.Close();
                }
            }
            return result;
        }
    }

    public class HttpItem
    {
        public string Method { get; set; }

        public string URL { get; set; }

        public int Timeout { get; set; }

        public int ReadWriteTimeout { get; set; }

        public string UserAgent { get; set; }

        public Encoding Encoding { get; set; }

        public WebHeaderCollection Header { get; set; }

        public PostDataType PostDataType { get; set; }

        public Encoding PostEncoding { get; set; }

        public byte[] PostdataByte { get; set; }

        public bool Expect100Continue { get; set; }

        public string ContentType { get; set; }
    }

    public class HttpResult
    {
        /// <summary>
        /// 0 when no answer came.
        /// </summary>
        public HttpStatusCode StatusCode { get; set; }
    }
}
