using System;
using System.IO;
using System.Net;
using System.Text;

namespace Caldanix.Agent
{
    /// <summary>
    /// Posts a body to a server that asks for HTTP digest authentication; the platform's HTTP
    /// stack answers the challenge with the given user and password.
    /// </summary>
    class HttpClientDigestAuth
    {
        /// <summary>
        /// The last request, kept so that Terminate can abort it while it is in flight.
        /// </summary>
        public static HttpWebRequest _httpWebRequest;

        /// <summary>
        /// True when the server took the body (200); false when it refused it or was unreachable.
        /// </summary>
        public static bool Post(string url, string user, string password, string body)
        {
            try
            {
                HttpWebRequest request = _httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "text/xml; charset=utf-8";
                request.Credentials = new NetworkCredential(user, password);
                // Buffered, so the body can be sent again after the server's challenge.
                request.AllowWriteStreamBuffering = true;
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Caldanix: log post failed: " + e.Message);
                return false;
            }
        }
    }
}
