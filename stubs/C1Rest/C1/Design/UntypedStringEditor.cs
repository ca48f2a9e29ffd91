// Stand-in for the controls library's design-time UntypedStringEditor (a property grid editor for object-typed text properties), which only the design table names.
using Microsoft.Windows.Design.PropertyEditing;

namespace C1.Design
{
    public class UntypedStringEditor : PropertyValueEditor
    {
    }
}
