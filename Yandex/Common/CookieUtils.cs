using System;
using System.Globalization;
using System.Net;

namespace Yandex.Common
{
    /// <summary>
    /// Writes a cookie as the text of a Set-Cookie header and reads it back.
    /// </summary>
    public static class CookieUtils
    {
        private const string ExpiresFormat = "R";

        public static string GetServerCookieText(Cookie cookie)
        {
            var text = cookie.Name + "=" + cookie.Value;
            if (!string.IsNullOrEmpty(cookie.Domain))
                text += "; domain=" + cookie.Domain;
            if (!string.IsNullOrEmpty(cookie.Path))
                text += "; path=" + cookie.Path;
            if (cookie.Expires != DateTime.MinValue)
                text += "; expires=" + cookie.Expires.ToUniversalTime().ToString(ExpiresFormat, CultureInfo.InvariantCulture);
            if (cookie.Secure)
                text += "; secure";
            if (cookie.HttpOnly)
                text += "; httponly";
            return text;
        }

        public static Cookie ParseServerCookieText(string text)
        {
            var parts = text.Split(';');
            var nameValue = parts[0].Split(new[] { '=' }, 2);
            if (nameValue.Length != 2 || nameValue[0].Trim().Length == 0)
                throw new FormatException("Not a cookie: " + text);
            var cookie = new Cookie(nameValue[0].Trim(), nameValue[1].Trim());
            for (int i = 1; i < parts.Length; i++)
            {
                var attribute = parts[i].Split(new[] { '=' }, 2);
                var value = attribute.Length > 1 ? attribute[1].Trim() : "";
                switch (attribute[0].Trim().ToLowerInvariant())
                {
                    case "domain":
                        cookie.Domain = value;
                        break;
                    case "path":
                        cookie.Path = value;
                        break;
                    case "expires":
                        cookie.Expires = DateTime.ParseExact(value, ExpiresFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal).ToLocalTime();
                        break;
                    case "secure":
                        cookie.Secure = true;
                        break;
                    case "httponly":
                        cookie.HttpOnly = true;
                        break;
                }
            }
            return cookie;
        }
    }
}
