// Stand-in for the designer's Microsoft.Windows.Design.Metadata.AttributeCallbackBuilder (designer host API).
using System;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>Adds attributes to the members of one type, into the builder it was made for.</summary>
    public sealed class AttributeCallbackBuilder
    {
        readonly AttributeTableBuilder builder;

        internal AttributeCallbackBuilder(AttributeTableBuilder builder, Type callbackType)
        {
            this.builder = builder;
            CallbackType = callbackType;
        }

        public Type CallbackType { get; private set; }

        public void AddCustomAttributes(string memberName, params Attribute[] attributes)
        {
            builder.AddCustomAttributes(CallbackType, memberName, attributes);
        }
    }
}
