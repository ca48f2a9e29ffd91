namespace Yandex.Money.WP.ViewModel
{
    public interface IDepositionsVirtualList : IOperationsVirtualList
    {
    }
}
