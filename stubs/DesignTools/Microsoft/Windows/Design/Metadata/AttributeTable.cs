// Stand-in for the designer's Microsoft.Windows.Design.Metadata.AttributeTable (designer host API).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>The design-time attributes of types and their members, as an AttributeTableBuilder made them.</summary>
    public sealed class AttributeTable
    {
        readonly Dictionary<Type, List<Attribute>> typeAttributes;
        readonly Dictionary<Type, Dictionary<string, List<Attribute>>> memberAttributes;

        internal AttributeTable(Dictionary<Type, List<Attribute>> typeAttributes, Dictionary<Type, Dictionary<string, List<Attribute>>> memberAttributes)
        {
            this.typeAttributes = typeAttributes;
            this.memberAttributes = memberAttributes;
        }

        public IEnumerable GetCustomAttributes(Type type)
        {
            List<Attribute> list;
            return typeAttributes.TryGetValue(type, out list) ? list.ToArray() : new Attribute[0];
        }

        public IEnumerable GetCustomAttributes(Type ownerType, string memberName)
        {
            Dictionary<string, List<Attribute>> members;
            List<Attribute> list;
            if (memberAttributes.TryGetValue(ownerType, out members) && members.TryGetValue(memberName, out list))
                return list.ToArray();
            return new Attribute[0];
        }
    }
}
