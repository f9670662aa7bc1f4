using System;
using System.Windows.Forms;
using Xilium.CefGlue;
using G.DeskCore.Control;
using System.Collections.Specialized;
using System.IO;

namespace G.DeskCore.CEF
{
    public class LocalCacheResourceHandler : CefResourceHandler
    {
        private static int _requestNo;

        private byte[] responseData;
        private string _mimeType = string.Empty;
        private int pos;
        private bool hasException = false;

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            System.Threading.Interlocked.Increment(ref _requestNo);
            try
            {
                var lastIndex = request.Url.IndexOf("/local-cache");
                // 12 is the length of "/local-cache"; the rest of the URL, less any query or
                // fragment, becomes the relative file name, as the local-cache extension stores it.
                string fileName = request.Url.Substring(lastIndex + 12, request.Url.Length - lastIndex - 12).Split('?', '#')[0];
                // A URL that ends right at "/local-cache" leaves an empty name. Indexing it
                // throws, and the catch cancels the request.
                if (fileName[0]!='/')
                {
                    fileName = "/" + fileName;
                }
                string cacheRoot = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "local-cache\\");
                // The resolved path must start with cacheRoot, which ends in a separator, so
                // segments such as ".." cannot reach files outside the cache folder.
                string path = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "local-cache"+ fileName.Replace("/","\\"));
                // Both the file and its .mime companion must exist. When either is missing, the
                // request still continues, but with a 404 instead of being cancelled.
                if (path.StartsWith(cacheRoot, StringComparison.OrdinalIgnoreCase) && File.Exists(path)&&File.Exists(path+".mime"))
                {
                    //get mimetype
                    using (StreamReader file = new StreamReader(path+".mime"))
                    {
                        // The whole text of the .mime file is used as the MIME type, without
                        // trimming.
                        _mimeType = file.ReadToEnd();
                        
                    }
                    //get file
                    using (var file = File.OpenRead(path))
                    {
                        responseData = new byte[file.Length];
                        file.Read(responseData, 0, (int)file.Length);
                    }
                }
                else
                {
                    hasException = true;
                }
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
            // On a 404, _mimeType is still empty and the length is 0.
            response.MimeType = _mimeType ;
            if (!hasException)
            {
                response.Status = 200;
                responseLength = responseData.Length;
            }
            else
            {
                response.Status = 404;
                responseLength = 0;
            }
            
            var headers = new NameValueCollection(StringComparer.InvariantCultureIgnoreCase);
            headers.Add("Cache-Control", "private");
            headers.Add("Access-Control-Allow-Origin", "*");
            response.SetHeaderMap(headers);
            redirectUrl = null;

        }

        protected override bool ReadResponse(System.IO.Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            // pos carries progress across calls, and returning false ends the response.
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

        protected override bool CanGetCookie(CefCookie cookie)
        {
            // Cookies are neither sent with nor stored from cache responses.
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
