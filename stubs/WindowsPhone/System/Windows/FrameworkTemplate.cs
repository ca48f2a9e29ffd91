// Stands in for Silverlight's System.Windows.FrameworkTemplate: keeps its XAML and builds a fresh tree from it on demand.
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public abstract class FrameworkTemplate : DependencyObject
    {
        /// <summary>The template's content element and the loader context it was read in.</summary>
        internal XElement Content;
        internal XamlLoader Loader;

        internal DependencyObject LoadContent(DependencyObject templatedParent)
        {
            if (Content == null || Loader == null)
                return null;
            return Loader.LoadTemplateContent(Content, templatedParent) as DependencyObject;
        }
    }
}
