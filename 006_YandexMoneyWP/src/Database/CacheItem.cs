/*
 * Pairs a value of any type with an integer position index.
 */
namespace Yandex.Money.WP.Database
{
	public class CacheItem<T>
	{
		public int Index { get; set; }

		public T Item { get; set; }
	}
}
