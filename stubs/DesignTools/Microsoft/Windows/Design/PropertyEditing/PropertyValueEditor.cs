// Stand-in for the designer's Microsoft.Windows.Design.PropertyEditing.PropertyValueEditor (designer host API).
namespace Microsoft.Windows.Design.PropertyEditing
{
    /// <summary>Base of the property grid's value editors.</summary>
    public class PropertyValueEditor
    {
    }
}
