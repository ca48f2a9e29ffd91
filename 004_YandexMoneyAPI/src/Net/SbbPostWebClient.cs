/*
 * Implements IPostWebClient over an external HTTPS client component, running each POST on a
 * BackgroundWorker. The constructor wires the component's header, data and certificate callbacks
 * and the worker's events. UploadDataAsync passes the URI to DoWorkHandler, which copies cookies
 * and form fields into the request, posts synchronously, stores response cookies and headers, and
 * packs the result and accumulated body into UploadDataCompletedEventArgs.
 * RunWorkerCompletedHandler then raises UploadDataCompleted with that result or an error. The body
 * builder and decoder belong to the instance, so each instance carries one request at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using SBHTTPSClient;
using SBSimpleSSL;
using SBStringList;
using SBSSLCommon;
using SBUtils;
using Yandex.Common;
using Yandex.Money.API.Net.Interfaces;
using SBX509;

namespace Yandex.Money.API.Net
{
	public class SbbPostWebClient : IPostWebClient
	{
		private readonly BackgroundWorker _backgroundWorker = new BackgroundWorker();
		private readonly TElHTTPSClient _httpsClient = new TElHTTPSClient();
        /// <summary>
        /// Collects decoded body text across OnData chunks and is cleared at the start of each
        /// request.
        /// </summary>
        private readonly StringBuilder _responseBodyBuilder = new StringBuilder();
        /// <summary>
        /// Stateful UTF-8 decoder: a multi-byte character split across two chunks is decoded once
        /// both parts arrive. It is reset per request.
        /// </summary>
        private readonly Decoder _responseDecoder = Encoding.UTF8.GetDecoder();
		
        private IDictionary<string, string> _postData;
		private WebHeaderCollection _requestHeaders;

	    /// <summary>
	    /// The static constructor runs once, before the first instance is built, so the license key
	    /// is set before any field initializer creates a TElHTTPSClient.
	    /// </summary>
	    static SbbPostWebClient()
	    {
            SBUtils.__Global.SetLicenseKey(@"YOUR_ZALRENO_LICENSE_KEY");
	    }

	    public SbbPostWebClient()
        {
            _httpsClient.OnPreparedHeaders += HttpsClientOnPreparedHeadersHandler;
            _httpsClient.OnData += HttpsClientOnDataHandler;
            _httpsClient.OnCertificateValidate += HttpsClientOnCertificateValidateHandler;
            _backgroundWorker.DoWork += DoWorkHandler;
            _backgroundWorker.RunWorkerCompleted += RunWorkerCompletedHandler;
        }

        public CookieContainer CookieContainer { get; set; }
        public bool AllowAutoRedirect
        {
			// Setting true stores -1 and false stores 0. The getter reports true for any nonzero
			// value.
			get { return _httpsClient.MaxRedirections != 0; }
            set { 
                _httpsClient.MaxRedirections = value ? -1 : 0; 
            }
        }

        public string Accept
        {
			get { return _httpsClient.RequestParameters.Accept; }
            set { _httpsClient.RequestParameters.Accept = value; }
        }

        public IDictionary<string, string> PostData
        {
            // Created lazily, so callers can add fields without assigning a dictionary first.
            // DoWorkHandler reads the field directly, so a PostData that was never touched posts
            // no fields.
            get { return _postData ?? (_postData = new Dictionary<string, string>()); }
            set { _postData = value; }
        }

        public WebHeaderCollection RequestHeaders
        {
            get { return (_requestHeaders ?? (_requestHeaders = new WebHeaderCollection())); }
            set { _requestHeaders = value; }
        }

        public void UploadDataAsync(Uri address)
        {
            // A call made while a previous POST is still running is dropped: nothing is sent and
            // no UploadDataCompleted is raised for it.
            if (_backgroundWorker.IsBusy)
                return;

            _backgroundWorker.RunWorkerAsync(address);
        }

        public event UploadDataCompletedHandler UploadDataCompleted;

        public bool SessionCookieSavingSupported
        {
            get { return true;}
        }

        private void OnUploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            if (UploadDataCompleted != null)
                UploadDataCompleted(sender, e);
        }

        /// <summary>
        /// Appends each stored header to the outgoing list as "Name: value". It reads the field
        /// rather than the property, so nothing is allocated when no headers were set.
        /// </summary>
        private void HttpsClientOnPreparedHeadersHandler(object sender, TElStringList headers)
        {
            if (_requestHeaders != null)
                foreach (string key in _requestHeaders)
                    headers.Add(key + ": " + _requestHeaders[key]);
        }

        /// <summary>
        /// Called once per received chunk. GetChars keeps bytes of an unfinished character inside
        /// the decoder until the next chunk completes it.
        /// </summary>
        private void HttpsClientOnDataHandler(object sender, byte[] buffer)
        {
            var chars = new char[_responseDecoder.GetCharCount(buffer, 0, buffer.Length)];
            var count = _responseDecoder.GetChars(buffer, 0, buffer.Length, chars, 0);
            _responseBodyBuilder.Append(chars, 0, count);
        }

	    private static void HttpsClientOnCertificateValidateHandler(object sender, TElX509Certificate x509Certificate, ref TSBBoolean validate)
	    {
		    validate = true;
	    }

        /// <summary>
        /// Runs on a worker thread; any exception thrown here reaches RunWorkerCompletedHandler as
        /// e.Error instead of propagating.
        /// </summary>
        private void DoWorkHandler(object sender, DoWorkEventArgs e)
        {
            var uri = ((Uri)e.Argument);
            // Clears body text, decoder state and the component's previous request and response,
            // so nothing carries over from an earlier POST on this instance.
            _responseBodyBuilder.Clear();
            _responseDecoder.Reset();

            _httpsClient.ClearRequest();
			_httpsClient.ClearResponse();

            // Copies by name and value only those cookies whose Expires is now or later.
            if (CookieContainer != null)
                foreach (var serverCookie in CookieContainer.GetCookies(uri).Cast<Cookie>().Where(cookie => DateTime.Now <= cookie.Expires))
                    _httpsClient.RequestCookies.Add(serverCookie.Name, serverCookie.Value);

            {
                var postData = new TElStringList();

                if (_postData != null)
                    foreach (var keyValuePair in _postData)
                        postData.Add(keyValuePair.Key, keyValuePair.Value);

                // Blocking POST of the form fields; its return value goes into
                // UploadDataCompletedEventArgs together with the body and headers.
                var result = _httpsClient.Post(uri.ToString(), postData, string.Empty, string.Empty, null, string.Empty, true);

                if (CookieContainer != null)
                {
                    // Each response cookie text is parsed and stored against the request URI. A
                    // cookie that fails to parse or add is logged and skipped, so it does not fail
                    // the request.
                    foreach (string cookieText in _httpsClient.ResponseCookies)
                    {
                        try
                        {
                            var cookie = CookieUtils.ParseServerCookieText(cookieText);
                            CookieContainer.Add(uri, cookie);
                        }
                        catch (Exception ex)
                        {
                            //Нам не нужно уведомлять об этом 
                            Logger.TrackException(ex);
                        }
                    }
                }

                // Splits each header line at its first ": ". For example, "Content-Type: text/xml"
                // gives index 12, key "Content-Type" and value "text/xml". Lines without the
                // separator are dropped, and a repeated name keeps its last value.
                var headers = new WebHeaderCollection();
                foreach (string header in _httpsClient.ResponseHeaders)
                {
                    int index = header.IndexOf(": ");
                    if (index >= 0)
                        headers[header.Substring(0, index)] = header.Substring(index + 2);
                }

                e.Result = new UploadDataCompletedEventArgs(result, _responseBodyBuilder.ToString(), headers, null);
            }
        }
        
        /// <summary>
        /// Raises UploadDataCompleted once per worker run. An exception becomes an error result,
        /// cancellation becomes an "Action cancelled" exception, and otherwise the args built in
        /// DoWorkHandler are passed on.
        /// </summary>
        private void RunWorkerCompletedHandler(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                OnUploadDataCompleted(this, new UploadDataCompletedEventArgs(e.Error));
                return;
            }

            if (e.Cancelled)
            {
                OnUploadDataCompleted(this, new UploadDataCompletedEventArgs(new Exception("Action cancelled")));
                return;
            }

            OnUploadDataCompleted(this, e.Result as UploadDataCompletedEventArgs);
        }
	}
}
