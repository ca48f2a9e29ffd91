// Stand-in for the designer's Microsoft.Windows.Design.Features.FeatureAttribute (designer host API).
using System;

namespace Microsoft.Windows.Design.Features
{
    /// <summary>Names a feature provider (e.g. a context menu provider) the designer attaches to a type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FeatureAttribute : Attribute
    {
        public FeatureAttribute(Type featureProviderType)
        {
            FeatureProviderType = featureProviderType;
        }

        public Type FeatureProviderType { get; private set; }
    }
}
