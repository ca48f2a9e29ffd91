// Stand-in for the wallet API's reply format: <mobile-api><user-state/><response><result code= action= delay=/>...</response></mobile-api>.
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Stubs.Servers
{
    internal static class WalletXml
    {
        public static XElement Error(string code, string text)
        {
            return new XElement("errors", new XElement("error", new XAttribute("code", code), new XElement("para", text)));
        }

        public static Task Write(HttpContext context, bool signedIn, int delay, string code, string action, object result, params object[] response)
        {
            var doc = new XElement("mobile-api",
                new XElement("user-state", new XElement(signedIn ? "ok" : "no-auth")),
                new XElement("response",
                    new XElement("result", new XAttribute("code", code), action == null ? null : new XAttribute("action", action),
                        new XAttribute("delay", delay), result),
                    response));
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/xml; charset=utf-8";
            return context.Response.WriteAsync(new XDeclaration("1.0", "utf-8", null) + "\n" + doc.ToString(SaveOptions.DisableFormatting));
        }

        public static Task WriteText(HttpContext context, string text)
        {
            context.Response.ContentType = "text/plain; charset=utf-8";
            return context.Response.WriteAsync(text);
        }

        public static Task WriteImage(HttpContext context, byte[] bytes, string contentType)
        {
            if (bytes == null)
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            context.Response.ContentType = contentType;
            context.Response.ContentLength = bytes.Length;
            return context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
