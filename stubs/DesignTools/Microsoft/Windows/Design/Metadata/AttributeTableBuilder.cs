// Stand-in for the designer's Microsoft.Windows.Design.Metadata.AttributeTableBuilder (designer host API).
using System;
using System.Collections.Generic;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>Collects design-time attributes per type and member, then makes an AttributeTable of them.</summary>
    public class AttributeTableBuilder
    {
        readonly Dictionary<Type, List<Attribute>> typeAttributes = new Dictionary<Type, List<Attribute>>();
        readonly Dictionary<Type, Dictionary<string, List<Attribute>>> memberAttributes = new Dictionary<Type, Dictionary<string, List<Attribute>>>();

        public void AddCustomAttributes(Type type, params Attribute[] attributes)
        {
            if (type == null) throw new ArgumentNullException("type");
            List<Attribute> list;
            if (!typeAttributes.TryGetValue(type, out list))
                typeAttributes[type] = list = new List<Attribute>();
            list.AddRange(attributes);
        }

        public void AddCustomAttributes(Type ownerType, string memberName, params Attribute[] attributes)
        {
            if (ownerType == null) throw new ArgumentNullException("ownerType");
            if (memberName == null) throw new ArgumentNullException("memberName");
            Dictionary<string, List<Attribute>> members;
            if (!memberAttributes.TryGetValue(ownerType, out members))
                memberAttributes[ownerType] = members = new Dictionary<string, List<Attribute>>();
            List<Attribute> list;
            if (!members.TryGetValue(memberName, out list))
                members[memberName] = list = new List<Attribute>();
            list.AddRange(attributes);
        }

        /// <summary>Makes a table of what was added so far; later additions don't change it.</summary>
        public AttributeTable CreateTable()
        {
            var types = new Dictionary<Type, List<Attribute>>();
            foreach (var pair in typeAttributes)
                types[pair.Key] = new List<Attribute>(pair.Value);
            var members = new Dictionary<Type, Dictionary<string, List<Attribute>>>();
            foreach (var pair in memberAttributes)
            {
                var copy = new Dictionary<string, List<Attribute>>();
                foreach (var member in pair.Value)
                    copy[member.Key] = new List<Attribute>(member.Value);
                members[pair.Key] = copy;
            }
            return new AttributeTable(types, members);
        }
    }
}
