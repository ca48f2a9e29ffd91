/*
 * Presents the operations held by a storage manager as a read-only virtual IList, and each
 * subclass picks the operation type through GetOperationType. Count asks the storage manager
 * directly. The indexer serves items from a cache that the storage manager rebuilds for the
 * requested index whenever that index is missing from it. Both members lock on the storage
 * manager. Clear only drops the cache, and most other list members throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Yandex.Collections;
using Yandex.Money.WP.Database;
using Yandex.Money.WP.Database.Interfaces;

namespace Yandex.Money.WP.ViewModel
{
	/// <summary>
	/// Список операций (движения средств)
	/// </summary>
	public abstract class OperationsList : IOperationsVirtualList
	{
		#region Конструкторы

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="storageManager">Менеджер хранилища данных</param>
		protected OperationsList(IStorageManager storageManager)
		{
			_storageManager = storageManager;
		}

		#endregion Конструкторы
		
		#region Защищенные методы

		/// <summary>
		/// Detaches each cached operation from its entry before emptying the dictionary, then nulls
		/// the field so the next indexer miss has to rebuild it. When no cache exists, only the
		/// field is nulled.
		/// </summary>
		private void ClearCache()
		{
			if (_cache != null)
			{
				foreach (var key in _cache.Keys)
				{
					_cache[key].Item = null;
				}
				_cache.Clear();
			}

			_cache = null;
			GC.Collect();
		}

		#endregion Защищенные методы

		#region Реализация IList<Operation>

		public IEnumerator<Operation> GetEnumerator()
		{
			throw new NotSupportedException();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Add(Operation item)
		{
			throw new NotSupportedException();
		}

		public void Clear()
		{
			ClearCache();
		}

		public bool Contains(Operation item)
		{
			throw new NotSupportedException();
		}

		public void CopyTo(Operation[] array, int arrayIndex)
		{
			throw new NotSupportedException();
		}

		public bool Remove(Operation item)
		{
			throw new NotSupportedException();
		}

		public bool IsReadOnly
		{
			get { throw new NotSupportedException(); }
		}

		public int IndexOf(Operation item)
		{
			throw new NotSupportedException();
		}

		public void Insert(int index, Operation item)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		public int Count
		{
			get
			{
				if (_storageManager == null)
				{
					return 0;
				}

				// Locking on the storage manager keeps this query from running at the same time as
				// the indexer's cache rebuild, which locks the same object.
				lock (_storageManager)
				{
					return _storageManager.OperationsCount(GetOperationType());
				}
			}
		}

		public Operation this[int index]
		{
			get
			{
				CacheItem<Operation> item;
				// On a hit, storage is not touched. On a miss the whole cache is discarded:
				// reading index 120 when the cache lacks it clears everything and asks storage for
				// a new cache built for index 120.
				if (_cache != null && _cache.TryGetValue(index, out item))
				{
					return item.Item;
				}

				if (_cache != null)
				{
					ClearCache();
				}

				if (_storageManager == null)
				{
					return null;
				}

				lock (_storageManager)
				{
					_cache = _storageManager.UpdateOperationsCache(index, GetOperationType());
					// Returns null when storage gives back no cache or the new cache still lacks
					// the index, so callers must allow for null items.
					return _cache != null && _cache.TryGetValue(index, out item) ? item.Item : null;
				}
			}
			set
			{
				
			}
		}

		#endregion Реализация IList<Operation>

		#region Реализация IOperationsVirtualList

		public abstract OperationType GetOperationType();

		#endregion Реализация IOperationsVirtualList

		#region Закрытые поля

		private MemoryCache<int, CacheItem<Operation>> _cache;
		private readonly IStorageManager _storageManager;

		#endregion Закрытые поля
	}
}
