using System;
using System.Net;

namespace Yandex.Money.API
{
    /// <summary>
    /// The outcome of one POST: either Error, or the status, body (text or bytes) and headers of the answer.
    /// </summary>
    public class UploadDataCompletedEventArgs : EventArgs
    {
        public UploadDataCompletedEventArgs(Exception error)
        {
            Error = error;
        }

        public UploadDataCompletedEventArgs(int httpStatusCode, string response, WebHeaderCollection responseHeaders, byte[] responseBytes)
        {
            HttpStatusCode = httpStatusCode;
            Response = response;
            ResponseHeaders = responseHeaders;
            ResponseBytes = responseBytes;
        }

        public Exception Error { get; private set; }

        public int HttpStatusCode { get; private set; }

        public string Response { get; private set; }

        public WebHeaderCollection ResponseHeaders { get; private set; }

        public byte[] ResponseBytes { get; private set; }
    }
}
