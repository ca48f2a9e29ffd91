namespace Yandex.Money.WP.ViewModel
{
    public interface IOutgoingsVirtualList : IOperationsVirtualList
    {
    }
}
