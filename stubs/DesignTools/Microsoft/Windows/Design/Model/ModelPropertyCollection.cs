// Stand-in for the designer's Microsoft.Windows.Design.Model.ModelPropertyCollection (designer host API).
using System;
using Microsoft.Windows.Design.Metadata;

namespace Microsoft.Windows.Design.Model
{
    /// <summary>The properties of a ModelItem, found by name on its object's type.</summary>
    public class ModelPropertyCollection
    {
        readonly ModelItem owner;

        internal ModelPropertyCollection(ModelItem owner)
        {
            this.owner = owner;
        }

        public ModelProperty this[PropertyIdentifier id]
        {
            get
            {
                if (!id.DeclaringType.IsAssignableFrom(owner.ItemType))
                    throw new ArgumentException(id.DeclaringType.Name + " is not a base of " + owner.ItemType.Name);
                var property = Find(id.Name);
                if (property == null) throw new ArgumentException("No property " + id.Name + " on " + owner.ItemType.Name);
                return property;
            }
        }

        public ModelProperty Find(string name)
        {
            var info = owner.ItemType.GetProperty(name);
            return info == null ? null : new ModelProperty(owner, info);
        }
    }
}
