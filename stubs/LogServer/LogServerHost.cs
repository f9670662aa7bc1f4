// Log server stand-in: the server behind the uploadLogUrl setting that receives uploaded log batches.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Threading;

namespace LogServer
{
    /// <summary>
    /// Answers HEAD and POST at one URL with Status and keeps each posted body with its headers.
    /// </summary>
    public class LogServerHost
    {
        private readonly HttpListener _listener = new HttpListener();

        public int Status = 200;

        public readonly BlockingCollection<PostedLog> Posts = new BlockingCollection<PostedLog>();

        public LogServerHost(string url)
        {
            _listener.Prefixes.Add(url.TrimEnd('/') + "/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    HttpListenerRequest request = context.Request;
                    if (request.HttpMethod == "POST")
                    {
                        using (StreamReader reader = new StreamReader(request.InputStream))
                        {
                            Posts.Add(new PostedLog { Body = reader.ReadToEnd(), Headers = request.Headers });
                        }
                    }
                    context.Response.StatusCode = request.HttpMethod == "POST" || request.HttpMethod == "HEAD" ? Status : 405;
                    context.Response.Close();
                }
            }
            catch (Exception) when (!_listener.IsListening)
            {
                // Stop closed the listener.
            }
        }
    }

    public class PostedLog
    {
        public string Body;

        public NameValueCollection Headers;
    }
}
