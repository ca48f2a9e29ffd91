/*
 * List of incoming operations: reuses OperationsList over the given storage manager and reports
 * OperationType.Incoming as its operation type.
 */
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// Входящие.
	/// </summary>
	public class IncomingsList : OperationsList, IIncomingsVirtualList
	{
		public IncomingsList(IStorageManager storageManager)
			: base(storageManager)
		{
		}

		public override OperationType GetOperationType()
		{
			return OperationType.Incoming;
		}

	}
}
