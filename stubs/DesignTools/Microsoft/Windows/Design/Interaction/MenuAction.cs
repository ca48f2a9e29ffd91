// Stand-in for the designer's Microsoft.Windows.Design.Interaction.MenuAction (designer host API).
using System;

namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>A context menu command; the designer raises Execute when the user picks it.</summary>
    public class MenuAction : MenuBase
    {
        public MenuAction(string displayName)
        {
            DisplayName = displayName;
        }

        public event EventHandler<MenuActionEventArgs> Execute;

        /// <summary>The designer's side: the user picked this entry for the given selection.</summary>
        public void Invoke(Selection selection)
        {
            var handler = Execute;
            if (handler != null) handler(this, new MenuActionEventArgs(selection));
        }
    }
}
