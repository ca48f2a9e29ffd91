// Stand-in for the analytics agent's log server: takes posted XML log batches behind HTTP digest authentication.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers.Analytics
{
    /// <summary>
    /// Knows the registered apps (id and key), checks each post's digest answer against the key
    /// (RFC 2617, qop "auth"), and keeps the logs it took, per app. While Offline, it drops every
    /// connection as an unreachable server would.
    /// </summary>
    public class AnalyticsLogServer : IStandInService
    {
        private const string Realm = "logs";

        private readonly ConcurrentDictionary<string, string> _apps = new ConcurrentDictionary<string, string>();
        private readonly List<ReceivedLog> _received = new List<ReceivedLog>();

        public IEnumerable<string> Hosts
        {
            get { return new[] { "log.analytics.example" }; }
        }

        public bool Offline { get; set; }

        public void RegisterApp(string appId, string key)
        {
            _apps[appId] = key;
        }

        /// <summary>The logs taken for an app, oldest first.</summary>
        public List<ReceivedLog> Received(string appId)
        {
            lock (_received)
                return _received.Where(l => l.AppId == appId).ToList();
        }

        public async Task HandleAsync(HttpContext context)
        {
            if (Offline)
            {
                context.Abort();
                return;
            }
            var body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
            var user = Authorized(context.Request);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                context.Response.Headers["WWW-Authenticate"] = "Digest realm=\"" + Realm + "\", nonce=\"" + Guid.NewGuid().ToString("N") + "\", qop=\"auth\", algorithm=MD5";
                return;
            }
            var batch = XElement.Parse(body);
            lock (_received)
            {
                foreach (var log in batch.Elements())
                    _received.Add(new ReceivedLog(user, (string)batch.Attribute("deviceid"), log));
            }
            await context.Response.WriteAsync("OK");
        }

        /// <summary>The app id whose key the request's digest answer matches, or null.</summary>
        private string Authorized(HttpRequest request)
        {
            var header = request.Headers["Authorization"].ToString();
            if (!header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase))
                return null;
            var fields = header.Substring(7).Split(',')
                .Select(f => f.Split(new[] { '=' }, 2))
                .Where(f => f.Length == 2)
                .ToDictionary(f => f[0].Trim(), f => f[1].Trim().Trim('"'));
            string user, key;
            if (!fields.TryGetValue("username", out user) || !_apps.TryGetValue(user, out key))
                return null;
            var ha1 = Md5(user + ":" + Realm + ":" + key);
            var ha2 = Md5(request.Method + ":" + fields.GetValueOrDefault("uri"));
            var expected = Md5(ha1 + ":" + fields.GetValueOrDefault("nonce") + ":" + fields.GetValueOrDefault("nc") + ":" + fields.GetValueOrDefault("cnonce") + ":" + fields.GetValueOrDefault("qop") + ":" + ha2);
            return expected == fields.GetValueOrDefault("response") ? user : null;
        }

        private static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }

    /// <summary>One log element the server took, with the app and device it came from.</summary>
    public class ReceivedLog
    {
        public ReceivedLog(string appId, string deviceId, XElement log)
        {
            AppId = appId;
            DeviceId = deviceId;
            Log = log;
        }

        public string AppId { get; }

        public string DeviceId { get; }

        public XElement Log { get; }

        public override string ToString()
        {
            return Log.ToString(SaveOptions.DisableFormatting);
        }
    }
}
