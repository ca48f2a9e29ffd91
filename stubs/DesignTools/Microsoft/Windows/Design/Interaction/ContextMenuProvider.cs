// Stand-in for the designer's Microsoft.Windows.Design.Interaction.ContextMenuProvider (designer host API).
using System;
using System.Collections.Generic;
using Microsoft.Windows.Design.Features;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>Offers context menu entries; the designer raises UpdateItemStatus before it shows them.</summary>
    public abstract class ContextMenuProvider : FeatureProvider
    {
        readonly List<MenuBase> items = new List<MenuBase>();

        public ICollection<MenuBase> Items
        {
            get { return items; }
        }

        public event EventHandler<MenuActionEventArgs> UpdateItemStatus;

        /// <summary>The designer's side: the menu is about to be shown for the given selection.</summary>
        public void Update(Selection selection)
        {
            var handler = UpdateItemStatus;
            if (handler != null) handler(this, new MenuActionEventArgs(selection));
        }
    }
}
