// Stands in for Silverlight's System.Windows.Navigation.UriMapping: "/Item/{id}" to "/Item.xaml?id={id}"; the original query is kept.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Windows.Navigation
{
    public sealed class UriMapping
    {
        public Uri Uri { get; set; }

        public Uri MappedUri { get; set; }

        /// <summary>The mapped Uri, or null when this mapping doesn't match.</summary>
        public Uri MapUri(Uri uri)
        {
            if (Uri == null || MappedUri == null)
                return null;
            string text = uri.OriginalString;
            int question = text.IndexOf('?');
            string path = question < 0 ? text : text.Substring(0, question);
            string query = question < 0 ? "" : text.Substring(question + 1);
            var names = new List<string>();
            string pattern = "^" + Regex.Replace(Regex.Escape(Uri.OriginalString), @"\\\{(\w+)}", m =>
            {
                names.Add(m.Groups[1].Value);
                return "(?<" + m.Groups[1].Value + ">[^/?]*)";
            }) + "$";
            var match = Regex.Match(path, pattern, RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            string mapped = MappedUri.OriginalString;
            foreach (var name in names)
                mapped = mapped.Replace("{" + name + "}", match.Groups[name].Value);
            if (query.Length > 0)
                mapped += (mapped.Contains("?") ? "&" : "?") + query;
            return new Uri(mapped, UriKind.Relative);
        }
    }
}
