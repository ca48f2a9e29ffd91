// Stands in for Silverlight's System.Windows.ResourceDictionary: keyed resources, merged dictionaries, and XAML by Source.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Markup;

namespace System.Windows
{
    public class ResourceDictionary : DependencyObject, IEnumerable
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        /// <summary>Looked in last (the application's resources fall back to the phone's theme).</summary>
        internal ResourceDictionary Fallback;
        Uri _source;

        public ResourceDictionary()
        {
            MergedDictionaries = new Collection<ResourceDictionary>();
        }

        public Collection<ResourceDictionary> MergedDictionaries { get; private set; }

        /// <summary>Setting it loads the XAML that the Uri names into this dictionary.</summary>
        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                if (value != null)
                    XamlLoader.LoadComponent(this, value);
            }
        }

        /// <summary>Own entries first, then the merged dictionaries, last first; null when absent.</summary>
        public object this[object key]
        {
            get
            {
                object value;
                TryFind(key, out value);
                return value;
            }
            set { _items[key] = value; }
        }

        public void Add(object key, object value)
        {
            _items.Add(key, value);
        }

        internal bool TryFind(object key, out object value)
        {
            if (_items.TryGetValue(key, out value))
                return true;
            for (int i = MergedDictionaries.Count - 1; i >= 0; i--)
            {
                if (MergedDictionaries[i].TryFind(key, out value))
                    return true;
            }
            return Fallback != null && Fallback.TryFind(key, out value);
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
