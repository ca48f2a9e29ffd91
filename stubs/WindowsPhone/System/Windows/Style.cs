// Stands in for Silverlight's System.Windows.Style: setters applied as style values below local values.
using System.Windows.Markup;

namespace System.Windows
{
    [ContentProperty("Setters")]
    public sealed class Style : DependencyObject
    {
        public Style()
        {
            Setters = new SetterBaseCollection();
        }

        public Style(Type targetType) : this()
        {
            TargetType = targetType;
        }

        public Type TargetType { get; set; }

        public SetterBaseCollection Setters { get; private set; }

        internal static void Apply(DependencyObject target, Style style, bool apply)
        {
            if (style == null)
                return;
            foreach (var setterBase in style.Setters)
            {
                var setter = setterBase as Setter;
                if (setter != null && setter.Property != null)
                    target.SetStyleValue(setter.Property, apply ? XamlValues.ConvertTo(setter.Value, setter.Property.PropertyType) : DependencyProperty.UnsetValue);
            }
        }
    }
}
