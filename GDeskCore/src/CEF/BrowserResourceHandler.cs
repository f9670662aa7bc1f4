/*
 * One instance serves one request. ProcessRequest reads the whole file into memory and records its
 * extension. GetResponseHeaders reports the length and a MIME type chosen from that extension, and
 * ReadResponse streams the buffer in chunks, tracking progress in pos.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using Xilium.CefGlue;

namespace G.DeskCore.CEF
{
    /// <summary>
    /// Serves a file from local\boots under the working directory; only the last URL segment, less
    /// any query or fragment, is used as the file name.
    /// </summary>
    public class BrowserResourceHandler : CefResourceHandler
    {
        private static int _requestNo;

        private byte[] responseData;
        private string fileExtension = string.Empty;
        private int pos;

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            System.Threading.Interlocked.Increment(ref _requestNo);

            try
            {
                var url = request.Url.Split('?', '#')[0];
                var lastIndex = url.LastIndexOf("/");
                string fileName = url.Substring(lastIndex + 1, url.Length - lastIndex - 1);
                // Both paths are fully resolved, and the file must stay under bootsRoot, which
                // ends in a separator. A name such as ".." resolves above boots, fails the prefix
                // test and cancels the request.
                string bootsRoot = Path.GetFullPath(Directory.GetCurrentDirectory() + "\\local\\boots\\");
                string path = Path.GetFullPath(Directory.GetCurrentDirectory() +"\\local\\boots\\" + fileName);
                if (!path.StartsWith(bootsRoot, StringComparison.OrdinalIgnoreCase))
                {
                    callback.Cancel();
                    return true;
                }

                // Extension is taken from the last dot of the URL without its query or fragment.
                var extendIndex = url.LastIndexOf(".");
                // Example: "app.js" gives "js". A URL with no dot gives extendIndex -1, so the
                // whole URL becomes the extension and falls to the text/html default.
                fileExtension = url.Substring(extendIndex + 1, url.Length - extendIndex - 1);

                // A missing or unreadable file throws here and reaches the catch, which cancels
                // the request.
                responseData = File.ReadAllBytes(path);
                callback.Continue();
            }
            catch
            {
                callback.Cancel();
            }

            return true;
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            // Every extension other than html, js and css, images included, is labelled text/html.
            switch (fileExtension)
            {
                case "html": response.MimeType = "text/html"; break;
                case "js": response.MimeType = "application/x-javascript"; break;
                case "css": response.MimeType = "text/css"; break;
                default: response.MimeType = "text/html"; break;
            }
            response.Status = 200;
            var headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
            headers.Add("Cache-Control", "private");
            headers.Add("Access-Control-Allow-Origin", "*");
            response.SetHeaderMap(headers);
            responseLength = responseData.Length;
            redirectUrl = null;
        }

        protected override bool ReadResponse(System.IO.Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            // pos persists between calls, and returning false ends the response. Example: for
            // 10000 bytes read 4096 at a time, the calls return 4096, 4096 and 1808 bytes, then
            // false.
            if (bytesToRead == 0 || pos >= responseData.Length)
            {
                bytesRead = 0;
                return false;
            }

            int count = Math.Min(bytesToRead, responseData.Length - pos);
            response.Write(responseData, pos, count);
            pos += count;
            bytesRead = count;
            return true;
        }

        /// <summary>
        /// Cookies are neither sent with nor stored from these local responses.
        /// </summary>
        protected override bool CanGetCookie(CefCookie cookie)
        {
            return false;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            return false;
        }

        protected override void Cancel()
        {
        }
    }
}
