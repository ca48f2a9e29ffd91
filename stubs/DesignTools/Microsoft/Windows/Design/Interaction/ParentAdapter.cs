// Stand-in for the designer's Microsoft.Windows.Design.Interaction.ParentAdapter (designer host API).
using System;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>Decides how a dropped item is made a child of a parent item.</summary>
    public abstract class ParentAdapter
    {
        public virtual bool CanParent(ModelItem parent, Type childType)
        {
            return true;
        }

        public abstract void Parent(ModelItem newParent, ModelItem child);

        public virtual ModelItem RedirectParent(ModelItem parent, Type childType)
        {
            return parent;
        }

        public abstract void RemoveParent(ModelItem currentParent, ModelItem newParent, ModelItem child);
    }
}
