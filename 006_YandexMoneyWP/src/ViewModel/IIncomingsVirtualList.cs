namespace Yandex.Money.WP.ViewModel
{
    public interface IIncomingsVirtualList : IOperationsVirtualList
    {
    }
}
