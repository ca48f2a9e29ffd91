// Stands in for Silverlight's System.Windows.Controls.Primitives.IItemContainerGenerator.
namespace System.Windows.Controls.Primitives
{
    public interface IItemContainerGenerator
    {
        DependencyObject GenerateNext(out bool isNewlyRealized);

        GeneratorPosition GeneratorPositionFromIndex(int itemIndex);

        ItemContainerGenerator GetItemContainerGeneratorForPanel(Panel panel);

        void PrepareItemContainer(DependencyObject container);

        IDisposable StartAt(GeneratorPosition position, GeneratorDirection direction, bool allowStartAtRealizedItem);
    }
}
