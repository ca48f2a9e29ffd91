/*
 * Plain data holder for one shop. ToString prints only the name, Scid, tags and the three
 * categories, one per line, and leaves out the update time, weight and deleted flag.
 */
namespace Yandex.Money.API.DTO
{
	public class Shop
	{
		public string ShopName { get; set; }

		public int Scid { get; set; }

		public string Category1 { get; set; }

		public string Category2 { get; set; }

		public string Category3 { get; set; }

		public string LastUpdateTime { get; set; }

		public string Tags { get; set; }

		public int Weight { get; set; }

		public bool Deleted { get; set; }

		public override string ToString()
		{
			return string.Format("ShopName = {0}\nScid = {1}\nTags = {2}\nCategory1 = {3}\nCategory2 = {4}\nCategory3 = {5}", ShopName, Scid, Tags, Category1, Category2, Category3);
		}
	}
}
