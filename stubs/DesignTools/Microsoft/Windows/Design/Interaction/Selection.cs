// Stand-in for the designer's Microsoft.Windows.Design.Interaction.Selection (designer host API).
using System.Collections.Generic;
using Microsoft.Windows.Design.Model;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>The items selected on the design surface; the first is the primary selection.</summary>
    public class Selection
    {
        readonly List<ModelItem> items;

        public Selection(params ModelItem[] selectedObjects)
        {
            items = new List<ModelItem>(selectedObjects);
        }

        public ModelItem PrimarySelection
        {
            get { return items.Count > 0 ? items[0] : null; }
        }
    }
}
