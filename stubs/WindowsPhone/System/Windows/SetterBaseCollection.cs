// Stands in for Silverlight's System.Windows.SetterBaseCollection.
using System.Collections.ObjectModel;

namespace System.Windows
{
    public sealed class SetterBaseCollection : Collection<SetterBase>
    {
    }
}
