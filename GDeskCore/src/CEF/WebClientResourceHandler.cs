/*
 * Sends a request through WebClient on a new thread and buffers the whole reply. ProcessRequest
 * returns at once. The thread fills responseData and responseHeader, or the status fields on
 * failure, then sets _complete and calls callback.Continue. GetResponseHeaders and ReadResponse
 * check _complete before using those fields. Each request also replaces the process-wide
 * certificate callback with one that accepts a certificate only when SslPolicyErrors is None.
 */
using System;
using System.IO;
using Xilium.CefGlue;
using System.Net;
using G.DeskCommon;
using System.Net.Security;
using System.Threading;

namespace G.DeskCore.CEF
{
    public class WebClientResourceHandler : CefResourceHandler
    {
        private static int _requestNo;
        private bool _complete = false;
        private byte[] responseData;
        private string _mimeType = string.Empty;
        private int pos;
        private bool hasException = false;
        private WebHeaderCollection responseHeader;
        private long responseErrorDataLength;
        private int _status_code = 200;
        private string _status_description = string.Empty;
        private CefRequest _request;


        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            System.Threading.Interlocked.Increment(ref _requestNo);
            // The instance fields below are written by the worker thread and read by later CEF
            // callbacks.
            _complete = false;
            var uri = new Uri(request.Url);
            _request = request;
            //WebClient异步不好实现，神坑，那只好采用纯异步的线程模式
            System.Net.ServicePointManager.ServerCertificateValidationCallback =
            (object o, System.Security.Cryptography.X509Certificates.X509Certificate c, System.Security.Cryptography.X509Certificates.X509Chain ch, SslPolicyErrors e) =>
            { return e == SslPolicyErrors.None; };
            // The blocking WebClient calls run off the CEF thread, and the callback resumes CEF
            // when they finish.
            new Thread(new ThreadStart(()=> 
            {
                try
                {
                    
                    using (WebClient webClient = new WebClient())
                    {
                        // The browser's request headers are copied onto the WebClient before
                        // sending.
                        webClient.Headers = CommonClass.SafeCopyWebHeader(_request.GetHeaderMap());
                        byte[] _postDataBytes = null;
                        // GET, in any case, is sent with DownloadData. Every other method is sent
                        // with UploadData, using the request's own verb.
                        if (_request.Method.ToLower() == "get")
                        {
                            responseData = webClient.DownloadData(_request.Url);
                            responseHeader = webClient.ResponseHeaders;
                        }
                        else
                        {
                            if (_request.PostData != null)
                            {
                                // Two passes build the body. The first sums BytesCount, and the
                                // second copies each element at a running offset. Example:
                                // elements of 3 and 5 bytes give an 8-byte array, with the second
                                // element copied at offset 3.
                                int datanumLength = _request.PostData.GetElements().Length;
                                long datasize = 0;
                                for (int i = 0; i < datanumLength; i++)
                                {
                                    datasize += _request.PostData.GetElements()[i].BytesCount;
                                }
                                _postDataBytes = new byte[datasize];
                                long _lastcopylength = 0;
                                for (int i = 0; i < datanumLength; i++)
                                {
                                    CefPostDataElement element = _request.PostData.GetElements()[i];
                                    Array.Copy(element.GetBytes(), 0, _postDataBytes, _lastcopylength, element.BytesCount);
                                    _lastcopylength += element.BytesCount;
                                }
                            }
                            else
                            {
                                // A non-GET request without post data is sent with an empty body.
                                _postDataBytes = new byte[0];
                            }
                            responseData = webClient.UploadData(_request.Url, _request.Method, _postDataBytes);
                            responseHeader = webClient.ResponseHeaders;
                        }
                    }
                }
                catch (WebException ex)
                {
                    // An HTTP error with a response keeps that response's status code and
                    // description. Without a response, 400 and the exception message are used. In
                    // both cases no body is returned.
                    if (ex.Response != null)
                    {
                        _status_code = (int)((HttpWebResponse)ex.Response).StatusCode;
                        _status_description = ((HttpWebResponse)ex.Response).StatusDescription;
                    }
                    else
                    {
                        _status_code = 400;
                        _status_description = ex.Message;
                    }
                    responseErrorDataLength = 0;
                    hasException = true;
                }
                catch (Exception ex)
                {
                    // Any other failure is reported as 500 and logged.
                    _status_code = 500;
                    _status_description = ex.Message;
                    responseErrorDataLength = 0;
                    Logger.Current.Error(ex);
                    hasException = true;
                }
                finally
                {
                    // This runs on success and on failure alike, so CEF is always resumed and the
                    // other methods see _complete.
                    _complete = true;
                    callback.Continue();
                }
            })).Start();
            return true;
        }
        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            redirectUrl = null;
            // Before the worker finishes, the length is reported as -1 and no status is set.
            if (!_complete)
            {
                responseLength = -1;
                return;
            }
            if (hasException)
            {
                response.Status = _status_code;
                response.StatusText = _status_description;
                responseLength = responseErrorDataLength;
                return;
            }
            // A successful reply is always reported as 200 OK, together with the headers WebClient
            // received.
            response.Status = 200;
            response.StatusText = "OK";
            responseLength = responseData.Length;
            response.SetHeaderMap(responseHeader);
        }

        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            // While the worker is still running, no bytes are returned, and returning true with
            // Continue keeps the read going.
            if (!_complete)
            {
                bytesRead = 0;
                callback.Continue();
                return true;
            }
            // After completion, the buffer is streamed the same way, with pos carrying progress
            // between calls.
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
            // Unlike the local handlers, this one lets cookies be sent and stored.
            return true;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            return true;
        }

        protected override void Cancel()
        {
        }
    }
}
