// Stand-in for the designer's Microsoft.Windows.Design.Metadata.PropertyIdentifier (designer host API).
using System;

namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>Names a property by its declaring type and name.</summary>
    public struct PropertyIdentifier
    {
        public PropertyIdentifier(Type declaringType, string name)
        {
            if (declaringType == null) throw new ArgumentNullException("declaringType");
            if (name == null) throw new ArgumentNullException("name");
            DeclaringType = declaringType;
            Name = name;
        }

        public Type DeclaringType { get; private set; }

        public string Name { get; private set; }
    }
}
