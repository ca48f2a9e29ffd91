// Stands in for Silverlight's System.Windows.StyleTypedPropertyAttribute.
namespace System.Windows
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class StyleTypedPropertyAttribute : Attribute
    {
        public string Property { get; set; }

        public Type StyleTargetType { get; set; }
    }
}
