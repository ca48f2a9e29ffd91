// Stand-in for the designer's Microsoft.Windows.Design.Features.FeatureProvider (designer host API).
namespace Microsoft.Windows.Design.Features
{
    /// <summary>Base of the designer's feature providers.</summary>
    public abstract class FeatureProvider
    {
    }
}
