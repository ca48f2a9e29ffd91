using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// Класс, представляющий виртуальный список пополнений
	/// </summary>
	public class DepositionsList : OperationsList, IDepositionsVirtualList
	{
		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="storageManager">Менеджер хранилища данных</param>
		public DepositionsList(IStorageManager storageManager)
			: base(storageManager)
		{
			
		}

		#region Реализация IOperationsVirtualList

		/// <summary>
		/// Selects which kind of operations this list counts and loads from storage.
		/// </summary>
		public override OperationType GetOperationType()
		{
			return OperationType.Deposition;
		}

		#endregion Реализация IOperationsVirtualList
	}
}
