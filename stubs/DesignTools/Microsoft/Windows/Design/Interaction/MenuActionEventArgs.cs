// Stand-in for the designer's Microsoft.Windows.Design.Interaction.MenuActionEventArgs (designer host API).
using System;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>Carries the selection a context menu is shown or run for.</summary>
    public class MenuActionEventArgs : EventArgs
    {
        public MenuActionEventArgs(Selection selection)
        {
            Selection = selection;
        }

        public Selection Selection { get; private set; }
    }
}
