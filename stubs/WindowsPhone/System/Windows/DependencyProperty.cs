// Stands in for Silverlight's System.Windows.DependencyProperty: a named key into DependencyObject's value store.
using System;

namespace System.Windows
{
    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();

        internal DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata();
            IsAttached = attached;
        }

        internal string Name { get; private set; }

        internal Type PropertyType { get; private set; }

        internal Type OwnerType { get; private set; }

        internal PropertyMetadata Metadata { get; private set; }

        internal bool IsAttached { get; private set; }

        /// <summary>Values inherited down the element tree when not set (DataContext).</summary>
        internal bool Inherits { get; set; }

        internal object DefaultValue
        {
            get
            {
                object value = Metadata.DefaultValue;
                if (value == null && PropertyType.IsValueType && Nullable.GetUnderlyingType(PropertyType) == null)
                    Metadata.DefaultValue = value = Activator.CreateInstance(PropertyType);
                return value;
            }
        }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }
}
