// Stand-in for the designer's Microsoft.Windows.Design.PropertyEditing.NewItemTypesAttribute (designer host API).
using System;

namespace Microsoft.Windows.Design.PropertyEditing
{
    /// <summary>The item types the collection editor offers for a collection property.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class NewItemTypesAttribute : Attribute
    {
        public NewItemTypesAttribute(params Type[] types)
        {
            Types = types;
        }

        public Type[] Types { get; private set; }
    }
}
