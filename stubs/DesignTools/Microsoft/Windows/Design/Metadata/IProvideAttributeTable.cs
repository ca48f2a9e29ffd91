// Stand-in for the designer's Microsoft.Windows.Design.Metadata.IProvideAttributeTable (designer host API).
namespace Microsoft.Windows.Design.Metadata
{
    /// <summary>Implemented by a design assembly's class that gives the designer its attribute table.</summary>
    public interface IProvideAttributeTable
    {
        AttributeTable AttributeTable { get; }
    }
}
