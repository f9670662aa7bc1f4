/*
 * Execute checks that the first argument is an absolute URL and maps its path under local-cache in
 * the base directory. Only then does AsyncCall.Run get the callback, UnknownError as its failure
 * code, and a download that writes the bytes plus a .mime file holding the Content-Type.
 */
using System;
using System.IO;
using System.Net;
using Xilium.CefGlue;
using G.DeskCommon.Model;

namespace G.DeskCore.Plugin
{
    /// <summary>
    /// The `localCache` extension: store(url, callback) saves the URL's response under local-cache
    /// (the file and its .mime), where LocalCacheResourceHandler serves it as /local-cache/PATH.
    /// </summary>
    public class LocalCacheBrowserHandler : CefV8Handler
    {
        public Javascript Javascript { get; } = new Javascript("localCache", "store");

        protected override bool Execute(string name, CefV8Value obj, CefV8Value[] a, out CefV8Value returnValue, out string exception)
        {
            returnValue = null;
            exception = null;
            if (name != "store")
            {
                return false;
            }
            var cb = AsyncCall.Callback(a);
            try
            {
                Uri uri;
                if (!Uri.TryCreate(AsyncCall.Str(a, 0), UriKind.Absolute, out uri))
                {
                    throw new ArgumentException("url");
                }
                // the same path LocalCacheResourceHandler reads
                string path = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory + "local-cache" + uri.AbsolutePath.Replace("/", "\\"));
                AsyncCall.Run(cb, PrinterStatusCode.UnknownError, () =>
                {
                    using (var client = new WebClient())
                    {
                        var data = client.DownloadData(uri);
                        // Makes any missing folders first, since WriteAllBytes fails without them.
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.WriteAllBytes(path, data);
                        File.WriteAllText(path + ".mime", client.ResponseHeaders[HttpResponseHeader.ContentType]);
                    }
                    return new { code = ApiStatusCode.Success };
                });
            }
            catch (ArgumentException)
            {
                // A bad URL, or a path that GetFullPath rejects, ends here before any download
                // starts.
                returnValue = AsyncCall.ArgumentsError(cb);
            }
            return true;
        }
    }
}
