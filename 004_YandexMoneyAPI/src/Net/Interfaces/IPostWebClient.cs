/*
 * Contract for an asynchronous form-POST client: callers set cookies, redirect policy, Accept,
 * form fields and headers, call UploadDataAsync, then get the outcome through UploadDataCompleted.
 * SessionCookieSavingSupported decides whether YandexMoneyClient saves cookies or credentials.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Yandex.Money.API.Net.Interfaces
{
    public interface IPostWebClient
    {
        CookieContainer CookieContainer { get; set; }
        bool AllowAutoRedirect { get; set; }
        string Accept { get; set; }
        IDictionary<string, string> PostData { get; set; }
        WebHeaderCollection RequestHeaders { get; set; }
        void UploadDataAsync(Uri address);
        event UploadDataCompletedHandler UploadDataCompleted;

	    bool SessionCookieSavingSupported { get; }
    }
}
