// Stands in for the library's HTTPS client (SBHTTPSClient.TElHTTPSClient, not shipped): the members its callers use;
// posting ends at the library's licence check, which refuses every key.
using System;
using System.IO;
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

		/// <summary>Posts Fields as a form (or with the file) once the licence check lets it; no key is valid.</summary>
		public int Post(string URL, TElStringList Fields, string FileField, string FileName, Stream FileStream, string ContentType, bool CloseStream)
		{
			SBUtils.__Global.CheckLicenseKey();
			return 0;
		}
	}
}
