/*
 * Sends form-encoded POST requests with HttpWebRequest's Begin/End pattern and reports the result
 * through the UploadDataCompleted event. UploadDataAsync copies headers, cookies and redirect
 * settings onto the request. RequestReady then writes PostData as the body, and ResponseReady
 * reads the reply as bytes for image/jpg or as text for any other type. Each step catches its
 * exceptions and, if a handler is attached, passes them to the event rather than rethrowing.
 * PostData and RequestHeaders are created lazily, so callers can fill them before the call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using Yandex.Money.API.Net.Interfaces;

namespace Yandex.Money.API.Net
{
    public class HttpWebRequestPostWebClient : IPostWebClient
    {
        /// <summary>
        /// Null until set by the constructor or first read through PostData; RequestReady reads
        /// through the property, so a null here yields an empty body.
        /// </summary>
        private IDictionary<string, string> _postData;
        /// <summary>
        /// UploadDataAsync checks this field directly, so headers are copied only if RequestHeaders
        /// was read or assigned.
        /// </summary>
        private WebHeaderCollection _requestHeaders;

        public HttpWebRequestPostWebClient()
        {

        }

        public HttpWebRequestPostWebClient(IDictionary<string, string> parameters)
        {
            _postData = parameters;
        }

        public CookieContainer CookieContainer { get; set; }
        public bool AllowAutoRedirect { get; set; }
        public string Accept { get; set; }

        public IDictionary<string, string> PostData {
            get
            {
                return _postData ?? (_postData = new Dictionary<string, string>());
            }
            set
            {
                _postData = value;
            }
        }

        public WebHeaderCollection RequestHeaders {
            get
            {
                return _requestHeaders ?? (_requestHeaders = new WebHeaderCollection());
            }
            set { _requestHeaders = value; }
        }

        public void UploadDataAsync(Uri address)
        {
            try
            {
                var request = WebRequest.Create(address) as HttpWebRequest;
                
                // The as-cast gives null when the address scheme produces a non-HTTP request, and
                // that case is reported as an ArgumentException through the catch.
                if (request == null)
                    throw new ArgumentException("Invalid address");

                if (_requestHeaders != null)
                {
                    foreach (var key in _requestHeaders.AllKeys)
                    {
                        request.Headers[key] = _requestHeaders[key];
                    }    
                }
                request.AllowAutoRedirect = AllowAutoRedirect;
                request.Accept = Accept;
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.CookieContainer = CookieContainer;
                // As on the phone, where it is the default: the answer is read into memory, so its stream has a Length.
                request.AllowReadStreamBuffering = true;

                // The request itself is passed as state, so RequestReady and ResponseReady can get
                // it back from the async result.
                request.BeginGetRequestStream(RequestReady, request);
            }
            catch (Exception ex)
            {
                if (UploadDataCompleted != null)
                {
                    // A start failure is raised on a thread-pool thread, so handlers never run
                    // synchronously inside UploadDataAsync.
                    ThreadPool.QueueUserWorkItem(x => UploadDataCompleted(this, new UploadDataCompletedEventArgs(ex)));
                }
            }
        }

        public event UploadDataCompletedHandler UploadDataCompleted;

        public bool SessionCookieSavingSupported {
            get { return false; }
        }

        public void CancelAsync()
        {
            throw new NotImplementedException("CancelAsync not implemented");
        }

        private void RequestReady(IAsyncResult asyncResult)
        {
            try
            {
                var request = (HttpWebRequest) asyncResult.AsyncState;
                using (var stream = request.EndGetRequestStream(asyncResult))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        var sb = new StringBuilder();
                        // Appends URL-encoded pairs in dictionary order; e.g. {a: "1", b: "2"}
                        // builds "a=1&b=2&", and the trailing & is removed below.
                        foreach (var kvp in PostData)
                        {
                            sb.Append(string.Format("{0}={1}&", HttpUtility.UrlEncode(kvp.Key), HttpUtility.UrlEncode(kvp.Value)));
                        }
                        // Skipped when PostData is empty, leaving an empty body.
                        if (sb.Length > 0)
                        {
                            sb.Remove(sb.Length - 1, 1);
                        }
                        writer.Write(sb.ToString());
                        writer.Flush();
                    }                    
                }
                // The response is requested only after the body has been flushed and the stream
                // closed by the using blocks.
                request.BeginGetResponse(ResponseReady, request);
            }
            catch (Exception ex)
            {
                if (UploadDataCompleted != null)
                {
                    UploadDataCompleted(this, new UploadDataCompletedEventArgs(ex));
                }
            }
        }

        private void ResponseReady(IAsyncResult asyncResult)
        {
            try
            {
                var request = (HttpWebRequest) asyncResult.AsyncState;

                // With no response, the event gets a plain "no response" exception and
                // EndGetResponse is not called.
                if (!request.HaveResponse)
                {
                    if (UploadDataCompleted != null)
                    {
                        UploadDataCompleted(this, new UploadDataCompletedEventArgs(new Exception("no response")));
                    }
                    return;
                }

                // EndGetResponse throws WebException for error statuses, so those are reported
                // through the catch as exceptions, not as status codes.
                var response = (HttpWebResponse) request.EndGetResponse(asyncResult);
                string responseString = null;
                byte[] responseBytes = null;
                using (var responseStream = response.GetResponseStream())
                {
                    // Only the exact type image/jpg is read as bytes; image/jpeg, or a type with
                    // parameters, is decoded as text.
                    if (BytesRequired(response.ContentType))
                    {
                        using (var reader = new BinaryReader(responseStream))
                        {
                            // An empty body skips the read and leaves responseBytes null.
                            if (responseStream.Length > 0)
                            {
                                responseStream.Seek(0, SeekOrigin.Begin);
                                responseBytes = reader.ReadBytes((int)responseStream.Length);
                            }
                        }
                    }
                    else
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            responseString = reader.ReadToEnd();
                        }
                    }
                }
                if (UploadDataCompleted != null)
                {
                    // At most one of responseString and responseBytes is set; a byte response with
                    // an empty body leaves both null.
                    UploadDataCompleted(this, new UploadDataCompletedEventArgs((int)response.StatusCode, responseString, response.Headers, responseBytes));
                }
            }
            catch (Exception ex)
            {
                if (UploadDataCompleted != null)
                {
                    UploadDataCompleted(this, new UploadDataCompletedEventArgs(ex));
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive string comparison with no parsing of the content type.
        /// </summary>
        private static bool BytesRequired(string contentType)
        {
            return contentType == "image/jpg";
        }
    }
}
