using System.Collections.Generic;

namespace Yandex.Collections
{
	/// <summary>
	/// A dictionary holding at most capacity items; adding past it drops the oldest.
	/// </summary>
	public class MemoryCache<TKey, TValue>
	{
		private readonly int _capacity;
		private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();
		private readonly Queue<TKey> _order = new Queue<TKey>();

		public MemoryCache(int capacity)
		{
			_capacity = capacity;
		}

		public ICollection<TKey> Keys
		{
			get { return _items.Keys; }
		}

		public TValue this[TKey key]
		{
			get { return _items[key]; }
		}

		public void Add(TKey key, TValue value)
		{
			if (!_items.ContainsKey(key))
			{
				while (_items.Count >= _capacity && _order.Count > 0)
					_items.Remove(_order.Dequeue());
				_order.Enqueue(key);
			}
			_items[key] = value;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _items.TryGetValue(key, out value);
		}

		public void Clear()
		{
			_items.Clear();
			_order.Clear();
		}
	}
}
