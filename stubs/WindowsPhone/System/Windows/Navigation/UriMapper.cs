// Stands in for Silverlight's System.Windows.Navigation.UriMapper: the first mapping that matches maps the Uri.
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows.Navigation
{
    [ContentProperty("UriMappings")]
    public sealed class UriMapper : UriMapperBase
    {
        public UriMapper()
        {
            UriMappings = new Collection<UriMapping>();
        }

        public Collection<UriMapping> UriMappings { get; private set; }

        public override Uri MapUri(Uri uri)
        {
            foreach (var mapping in UriMappings)
            {
                var mapped = mapping.MapUri(uri);
                if (mapped != null)
                    return mapped;
            }
            return uri;
        }
    }
}
