// Stands in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: a key/value store saved to a file in the app's isolated store.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings _applicationSettings;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>Read from the store on first use; values whose type can't be read back are left out.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    var settings = new IsolatedStorageSettings();
                    settings.Load();
                    _applicationSettings = settings;
                }
                return _applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }

        public void Save()
        {
            var root = new XElement("settings");
            foreach (var pair in _values)
            {
                if (pair.Value == null)
                    continue;
                var type = pair.Value.GetType();
                var text = new System.Text.StringBuilder();
                using (var writer = XmlWriter.Create(text))
                    new DataContractSerializer(type).WriteObject(writer, pair.Value);
                root.Add(new XElement("entry", new XAttribute("key", pair.Key), new XAttribute("type", type.AssemblyQualifiedName), XElement.Parse(text.ToString())));
            }
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
                root.Save(stream);
        }

        /// <summary>The phone saving the settings when the app is closed or deactivated (PhoneApplicationService calls it after its handlers).</summary>
        internal static void SaveApplicationSettings()
        {
            if (_applicationSettings != null)
                _applicationSettings.Save();
        }

        private void Load()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                XElement root;
                using (var stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                    root = XElement.Load(stream);
                foreach (var entry in root.Elements("entry"))
                {
                    var type = Type.GetType((string)entry.Attribute("type"), false);
                    var value = entry.Elements().FirstOrDefault();
                    if (type == null || value == null)
                        continue;
                    using (var reader = value.CreateReader())
                        _values[(string)entry.Attribute("key")] = new DataContractSerializer(type).ReadObject(reader);
                }
            }
        }
    }
}
