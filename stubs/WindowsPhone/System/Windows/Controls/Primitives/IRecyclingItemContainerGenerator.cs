// Stands in for Silverlight's System.Windows.Controls.Primitives.IRecyclingItemContainerGenerator.
namespace System.Windows.Controls.Primitives
{
    public interface IRecyclingItemContainerGenerator : IItemContainerGenerator
    {
        void Recycle(GeneratorPosition position, int count);
    }
}
