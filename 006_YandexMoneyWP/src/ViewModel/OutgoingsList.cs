/*
 * List of outgoing operations: reuses OperationsList over the given storage manager and reports
 * OperationType.Outgoing as its operation type.
 */
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// Исходящие.
	/// </summary>
	public class OutgoingsList : OperationsList, IOutgoingsVirtualList
	{
		public override OperationType GetOperationType()
		{
			return OperationType.Outgoing;
		}		
		public OutgoingsList(IStorageManager storageManager)
			: base(storageManager)
		{
		}
	}
}
