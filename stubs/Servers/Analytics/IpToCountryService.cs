// Stand-in for the ip-to-country service the analytics agent asks: the caller's address looked up in a small table.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers.Analytics
{
    public class IpToCountryService : IStandInService
    {
        /// <summary>Address prefixes and their country codes; this machine's loopback stands for the phone's network.</summary>
        public Dictionary<string, string> Countries { get; } = new Dictionary<string, string>
        {
            { "127.", "RU" },
            { "::1", "RU" },
            { "192.0.2.", "FR" }
        };

        public IEnumerable<string> Hosts
        {
            get { return new[] { "ip-to-country.example" }; }
        }

        public Task HandleAsync(HttpContext context)
        {
            IPAddress address = context.Connection.RemoteIpAddress;
            if (address != null && address.IsIPv4MappedToIPv6)
                address = address.MapToIPv4();
            string text = address == null ? "" : address.ToString();
            string country = Countries.Where(c => text.StartsWith(c.Key)).Select(c => c.Value).FirstOrDefault();
            object answer = country == null
                ? (object)new { status = "fail", query = text }
                : new { status = "success", countryCode = country, query = text };
            context.Response.ContentType = "application/json";
            return context.Response.WriteAsync(JsonSerializer.Serialize(answer));
        }
    }
}
