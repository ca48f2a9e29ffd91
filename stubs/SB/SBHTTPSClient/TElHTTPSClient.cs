// Stands in for the library's HTTPS client (SBHTTPSClient.TElHTTPSClient, not shipped): the members its callers use, doing the
// request with .NET's HttpWebRequest (so the process's proxy and certificate settings apply), behind the licence check.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SBSSLCommon;
using SBStringList;
using SBUtils;
using SBX509;

namespace SBHTTPSClient
{
	public delegate void TSBHTTPHeadersEvent(object Sender, TElStringList Headers);

	public class TElHTTPRequestParams
	{
		public string Accept = "";
	}

	public class TElHTTPSClient
	{
		/// <summary>-1 follows any number of redirections, 0 none.</summary>
		public int MaxRedirections = 10;
		public readonly TElHTTPRequestParams RequestParameters = new TElHTTPRequestParams();
		public readonly TElStringList RequestCookies = new TElStringList();
		public readonly TElStringList ResponseCookies = new TElStringList();
		public readonly TElStringList ResponseHeaders = new TElStringList();

		/// <summary>Raised with the request's header lines ("Name: value"); handlers may add lines.</summary>
		public event TSBHTTPHeadersEvent OnPreparedHeaders;
		/// <summary>Raised with each piece of the response body.</summary>
		public event TSBDataEvent OnData;
		/// <summary>Raised with the server's certificate; Validate comes in as the process's own check says.</summary>
		public event TSBCertificateValidateEvent OnCertificateValidate;

		public void ClearRequest()
		{
			RequestParameters.Accept = "";
			RequestCookies.Clear();
		}

		public void ClearResponse()
		{
			ResponseCookies.Clear();
			ResponseHeaders.Clear();
		}

		/// <summary>
		/// Posts Fields (name=value lines) as a form, or as multipart/form-data with the file when FileStream is
		/// given, and returns the response's status code; the body goes to OnData.
		/// </summary>
		public int Post(string URL, TElStringList Fields, string FileField, string FileName, Stream FileStream, string ContentType, bool CloseStream)
		{
			SBUtils.__Global.CheckLicenseKey();
			ClearResponse();
			byte[] body;
			string contentType;
			if (FileStream == null)
			{
				StringBuilder form = new StringBuilder();
				for (int i = 0; i < Fields.Count; i++)
					form.Append(i > 0 ? "&" : "").Append(Uri.EscapeDataString(Fields.Name(i))).Append('=').Append(Uri.EscapeDataString(Fields.Value(i)));
				body = Encoding.UTF8.GetBytes(form.ToString());
				contentType = "application/x-www-form-urlencoded";
			}
			else
			{
				string boundary = "----" + Guid.NewGuid().ToString("N");
				MemoryStream ms = new MemoryStream();
				for (int i = 0; i < Fields.Count; i++)
					WriteText(ms, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Fields.Name(i) + "\"\r\n\r\n" + Fields.Value(i) + "\r\n");
				WriteText(ms, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + FileField + "\"; filename=\"" + FileName + "\"\r\nContent-Type: " +
					(string.IsNullOrEmpty(ContentType) ? "application/octet-stream" : ContentType) + "\r\n\r\n");
				FileStream.CopyTo(ms);
				if (CloseStream)
					FileStream.Dispose();
				WriteText(ms, "\r\n--" + boundary + "--\r\n");
				body = ms.ToArray();
				contentType = "multipart/form-data; boundary=" + boundary;
			}

			TElStringList headers = new TElStringList();
			headers.Add("Content-Type: " + contentType);
			if (!string.IsNullOrEmpty(RequestParameters.Accept))
				headers.Add("Accept: " + RequestParameters.Accept);
			if (RequestCookies.Count > 0)
			{
				StringBuilder cookies = new StringBuilder();
				for (int i = 0; i < RequestCookies.Count; i++)
					cookies.Append(i > 0 ? "; " : "").Append(RequestCookies.Name(i)).Append('=').Append(RequestCookies.Value(i));
				headers.Add("Cookie: " + cookies);
			}
			if (OnPreparedHeaders != null)
				OnPreparedHeaders(this, headers);

			HttpWebRequest request = WebRequest.CreateHttp(URL);
			request.Method = Encoding.ASCII.GetString(SBHTTPSConstants.__Global.HTTPCommandStrings[SBHTTPSConstants.__Global.SB_HTTP_REQUEST_POST]);
			request.AllowAutoRedirect = MaxRedirections != 0;
			if (MaxRedirections > 0)
				request.MaximumAutomaticRedirections = MaxRedirections;
			request.ServerCertificateValidationCallback = ValidateCertificate;
			for (int i = 0; i < headers.Count; i++)
			{
				string line = headers[i];
				int colon = line.IndexOf(':');
				if (colon > 0)
					request.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			using (Stream rs = request.GetRequestStream())
				rs.Write(body, 0, body.Length);

			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			{
				foreach (string name in response.Headers.AllKeys)
					foreach (string value in response.Headers.GetValues(name))
					{
						ResponseHeaders.Add(name + ": " + value);
						if (string.Equals(name, "Set-Cookie", StringComparison.OrdinalIgnoreCase))
							ResponseCookies.Add(value);
					}
				using (Stream stream = response.GetResponseStream())
				{
					byte[] buffer = new byte[8192];
					int n;
					while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
						if (OnData != null)
							OnData(this, SBUtils.__Global.CloneBuffer(buffer, 0, n));
				}
				return (int)response.StatusCode;
			}
		}

		private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			RemoteCertificateValidationCallback processCheck = ServicePointManager.ServerCertificateValidationCallback;
			TSBBoolean valid = (TSBBoolean)(errors == SslPolicyErrors.None || processCheck != null && processCheck(sender, certificate, chain, errors));
			if (OnCertificateValidate != null)
			{
				byte[] der = certificate.GetRawCertData();
				TElX509Certificate cert = new TElX509Certificate();
				cert.LoadFromBuffer(der, 0, der.Length);
				OnCertificateValidate(this, cert, ref valid);
			}
			return (bool)valid;
		}

		private static void WriteText(Stream Stream, string Text)
		{
			byte[] b = Encoding.UTF8.GetBytes(Text);
			Stream.Write(b, 0, b.Length);
		}
	}
}
