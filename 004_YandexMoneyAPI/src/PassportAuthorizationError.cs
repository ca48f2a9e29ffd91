/*
 * Exception describing a failed passport login. One constructor reads status, idkey and
 * captcha_url from the query string of a location URI and keeps every decoded pair in
 * LocationParams. The other constructor takes the three values directly and leaves LocationParams
 * empty. Message appends the status, and IsCaptchaRequired tells whether the status asks for a
 * captcha.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Yandex.Money.API
{
    public class PassportAuthorizationError : Exception
    {
        private readonly IDictionary<string, string> _locationParams = new Dictionary<string, string>();

        public PassportAuthorizationError(string location)
            : base("Yandex Passport Auth Error")
        {
            // Parsing must run first, since the three properties are filled only from keys it
            // found. Absent keys leave them null.
            ProcessHeaders(location);

            if (_locationParams.ContainsKey("status"))
            {
                Status = _locationParams["status"];
            }

            if (_locationParams.ContainsKey("idkey"))
            {
                IdKey = _locationParams["idkey"];
            }

            if (_locationParams.ContainsKey("captcha_url"))
            {
                CaptchaUrl = _locationParams["captcha_url"];
            }

        }

        public PassportAuthorizationError(string status, string idKey, string captchaUrl)
            : base("Yandex Passport Auth Error")
        {
            Status = status;
            IdKey = idKey;
            CaptchaUrl = captchaUrl;
        }

        private void ProcessHeaders(string location)
        {
            // location must be an absolute URI, otherwise the Uri constructor throws out of this
            // exception's constructor.
            Uri uri = new Uri(location);
            if (uri.Query.Length == 0) { return; }
            string[] pairs = uri.Query.TrimStart('?').Split('&');
            foreach (string pair in pairs)
            {
                try
                {
                    // The pair is split on every '=', so only the text up to a second '=' is kept
                    // as the value. A pair with no '=' throws on kv[1] and is skipped by the
                    // catch. For example, "?status=captcha-required&idkey=k" yields status and
                    // idkey.
                    string[] kv = pair.Split('=');
                    string key = HttpUtility.UrlDecode(kv[0]);
                    string value = HttpUtility.UrlDecode(kv[1]);
                    // For a repeated key, the first value wins.
                    if (!_locationParams.ContainsKey(key))
                    {
                        _locationParams.Add(key, value);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public override string Message
        {
            get
            {
                // With no status, the message ends in a bare " : " separator.
                return base.Message + " : " + Status;
            }
        }

        public string Status { get; private set; }

        public string IdKey { get; private set; }

        public string CaptchaUrl { get; private set; }

        public static class AuthorizationStatus
        {
            public const string Ok = "ok";
            public const string Login = "login-empty";
            public const string EmptyPassword = "password-empty";
            public const string CaptchaRequired = "captcha-required";
            public const string InvalidCaptcha = "captcha-invalid";
            public const string NoAccount = "account-not-found";
            public const string InvalidPassword = "password-invalid";
            public const string InternalError = "internal-exception";
            public const string UnknownError = "other";
            public const string NoNetwork = "no-network";
        }

        public IDictionary<string, string> LocationParams
        {
            get { return _locationParams; }
        }

        public bool IsCaptchaRequired()
        {
            // The comparison is case-insensitive, so "CAPTCHA-INVALID" also counts. A null Status
            // gives false.
            return "captcha-required".Equals(Status, StringComparison.OrdinalIgnoreCase)
                    || "captcha-invalid".Equals(Status, StringComparison.OrdinalIgnoreCase);
        }
    }
}
