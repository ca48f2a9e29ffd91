// Stand-in for the designer's Microsoft.Windows.Design.Interaction.PrimarySelectionContextMenuProvider (designer host API).
namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>A context menu provider shown for the primary selection.</summary>
    public abstract class PrimarySelectionContextMenuProvider : ContextMenuProvider
    {
    }
}
