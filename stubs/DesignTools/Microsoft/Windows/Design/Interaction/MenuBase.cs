// Stand-in for the designer's Microsoft.Windows.Design.Interaction.MenuBase (designer host API).
namespace Microsoft.Windows.Design.Interaction
{
    /// <summary>Base of the context menu's entries.</summary>
    public abstract class MenuBase
    {
        public string DisplayName { get; set; }
    }
}
