/*
 * List of operations that also reports which OperationType it holds.
 */
using System.Collections.Generic;
using Yandex.Money.WP.Database;

namespace Yandex.Money.WP.ViewModel
{
    public interface IOperationsVirtualList: IList<Operation>
    {
        OperationType GetOperationType();
    }
}
