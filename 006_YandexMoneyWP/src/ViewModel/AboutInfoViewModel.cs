/*
 * Reads the App element's attributes from WMAppManifest.xml into a static name-to-value dictionary
 * shared by all instances. Version is served from that dictionary, or is null when the attribute
 * is absent.
 */
namespace Yandex.Money.WP.ViewModel
{
  using System.Collections.Generic;
  using System.Xml.Linq;

  public class AboutInfoViewModel
  {
    private static Dictionary<string, string> _properties;

    private static Dictionary<string, string> Properties
    {
      get
      {
        // The manifest is loaded on first access only. A missing root or App element leaves the
        // cached dictionary empty, and it is never reloaded.
        if (_properties == null)
        {
          _properties = new Dictionary<string, string>();
          XDocument manifest = XDocument.Load("WMAppManifest.xml");
          XElement app = manifest.Root;
          if (app == null)
            return _properties;
          XElement appInfo = app.Element("App");
          if (appInfo == null)
            return _properties;
          foreach (XAttribute attribute in appInfo.Attributes())
            _properties.Add(attribute.Name.LocalName, attribute.Value);
        }
        return _properties;
      }
    }

    public string Version
    {
      get
      {
        if (!Properties.ContainsKey("Version"))
          return null;
        return Properties["Version"];
      }
    }
  }
}
