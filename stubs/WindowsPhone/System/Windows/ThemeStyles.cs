// Stands in for the platform's lookup of a control's default style: the Themes/generic.xaml that the DefaultStyleKey type's assembly embeds.
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;

namespace System.Windows
{
    internal static class ThemeStyles
    {
        static readonly Dictionary<Assembly, ResourceDictionary> Themes = new Dictionary<Assembly, ResourceDictionary>();

        /// <summary>Applies the theme's style for the key (as style values) when the key's assembly has a theme.</summary>
        internal static void Apply(Control control, Type key)
        {
            if (key == null)
                return;
            var assembly = key.Assembly;
            ResourceDictionary theme;
            lock (Themes)
            {
                if (!Themes.TryGetValue(assembly, out theme))
                {
                    var uri = new Uri("/" + assembly.GetName().Name + ";component/Themes/generic.xaml", UriKind.Relative);
                    using (Stream stream = Application.OpenResource(uri, assembly))
                    {
                        if (stream != null)
                            theme = new ResourceDictionary { Source = uri };
                    }
                    Themes[assembly] = theme;
                }
            }
            var style = theme == null ? null : theme[key] as Style;
            if (style != null)
                Style.Apply(control, style, true);
        }
    }
}
