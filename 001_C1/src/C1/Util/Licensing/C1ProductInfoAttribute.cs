using System;

namespace C1.Util.Licensing
{
    /// <summary>
    /// Marks an assembly as one of the C1 control assemblies; the design side looks for it by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class C1ProductInfoAttribute : Attribute
    {
    }
}
