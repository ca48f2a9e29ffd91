// Stands in for Silverlight's System.Windows.Markup.ContentPropertyAttribute: where XAML puts an element's child elements.
namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
