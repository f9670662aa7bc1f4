using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using G.DeskCommon;
using G.DeskCommon.Model;
using G.HttpServer.Ads;
using Newtonsoft.Json;

namespace G.HttpServer
{
    /// <summary>
    /// Aux device service: GET /ads/print?url=REPORT_URL&amp;count=N on the httpPort setting hands the
    /// report to the ads form and answers with its ADSPrinterCode.CallbackModel as JSON.
    /// </summary>
    public class BRIVIRIOWebServer
    {
        public static readonly BRIVIRIOWebServer Current = new BRIVIRIOWebServer();

        /// <summary>
        /// How long a request waits for the ads page before it is answered with 521.
        /// </summary>
        public static int TimeoutMilliseconds = 30 * 1000;

        private readonly ConcurrentDictionary<string, TaskCompletionSource<ADSPrinterCode.CallbackModel>> _requests = new ConcurrentDictionary<string, TaskCompletionSource<ADSPrinterCode.CallbackModel>>();
        private HttpListener _listener;

        public void Start()
        {
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://+:{0}/", ConfigurationManager.AppSettings["httpPort"]));
            _listener.Start();
            var listener = _listener;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(s => Answer(context));
                    }
                }
                catch (Exception ex) { Logger.Current.Info(ex.Message); }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        /// <summary>
        /// The ads form's answer for a request id; answers coming after the timeout are dropped.
        /// </summary>
        public void Complete(string id, ADSPrinterCode.CallbackModel model)
        {
            TaskCompletionSource<ADSPrinterCode.CallbackModel> request;
            if (id != null && _requests.TryRemove(id, out request))
            {
                request.TrySetResult(model);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                if (context.Request.Url.AbsolutePath != "/ads/print")
                {
                    response.StatusCode = 404;
                }
                else
                {
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Print(context.Request.QueryString["url"], context.Request.QueryString["count"])));
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                response.Close();
            }
            catch (Exception ex) { Logger.Current.Error(ex); }
        }

        /// <summary>
        /// A new request id goes with the report to the ads form; its answer, or 521 after the timeout.
        /// </summary>
        private ADSPrinterCode.CallbackModel Print(string url, string count)
        {
            var id = Guid.NewGuid().ToString("N");
            var request = new TaskCompletionSource<ADSPrinterCode.CallbackModel>();
            _requests[id] = request;
            try
            {
                AdsForm.BrowserHost.Print(url, count, id);
                return request.Task.Wait(TimeoutMilliseconds) ? request.Task.Result : Failed(PrinterStatusCode.GeneratePosCodePageCrashed);
            }
            catch (Exception ex)
            {
                Logger.Current.Error(ex);
                return Failed(PrinterStatusCode.GeneratePosCodeFailed);
            }
            finally
            {
                _requests.TryRemove(id, out request);
            }
        }

        private static ADSPrinterCode.CallbackModel Failed(int code)
        {
            return new ADSPrinterCode.CallbackModel { IsSuccess = false, Time = DateTime.Now, PrinterCode = code.ToString() };
        }
    }
}
