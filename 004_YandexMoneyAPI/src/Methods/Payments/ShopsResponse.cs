/*
 * Turns each child of the marts element into a Shop, drops those marked deleted and sorts the rest
 * by ascending weight; helpers map missing or malformed attributes to fixed defaults. Without
 * root, response or marts, Shops stays null.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;

namespace Yandex.Money.API.Methods.Payments
	{
	public class ShopsResponse : YmResponse
	{
		public List<Shop> Shops{ get; private set; }
		
		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (xml.Root == null)
				return;

			var response = xml.Root.Element(ResponseNode);
			if (response == null)
				return;

			var marts = response.Element("marts");
			if (marts == null)
				return;

			// OrderBy is stable, so shops with equal weight keep their document order.
			Shops = marts.Elements().Select(x => new Shop
										{
											ShopName = x.Value,
											Scid = ScidAttributeValue(x.Attribute("scid")),
                      Category1 = AttributeValue(x.Attribute("category1")),
                      Category2 = AttributeValue(x.Attribute("category2")),
                      Category3 = AttributeValue(x.Attribute("category3")),
											LastUpdateTime = LastUpdateTimeAttributeValue(x.Attribute("last-update-time")),
											Tags = AttributeValue(x.Attribute("tags")),
											Weight = WeightAttributeValue(x.Attribute("weight")),
											Deleted = DeletedAttributeValue(x.Attribute("deleted"))
										}).Where(x => !x.Deleted).OrderBy(x => x.Weight).ToList();
		}

    private static string AttributeValue(XAttribute attribute)
    {
      return attribute == null ? null : attribute.Value;
    }
		
		/// <summary>
		/// A missing or non-integer scid gives 0.
		/// </summary>
		private int ScidAttributeValue(XAttribute attribute)
		{
			if (attribute == null) return 0;

			int scid;

			return !int.TryParse(attribute.Value, out scid) ? 0 : scid;
		}

		private static bool DeletedAttributeValue(XAttribute attribute)
		{
			if (attribute == null) return false;

			bool isDeleted;

			// Only "true" in any letter case marks a shop deleted; missing or other text keeps it.
			return !bool.TryParse(attribute.Value, out isDeleted) ? false : isDeleted;
		}

		/// <summary>
		/// A missing weight sorts first (int.MinValue) while an unparsable one sorts last
		/// (int.MaxValue); "5" sorts between them as 5.
		/// </summary>
		private static int WeightAttributeValue(XAttribute attribute)
		{
			if (attribute == null) return int.MinValue;

			int weight;

			return !int.TryParse(attribute.Value, out weight) ? int.MaxValue : weight;
		}

		/// <summary>
		/// A parsable time is re-rendered with the "g" short date and time pattern of the current
		/// culture; missing or unparsable text gives null.
		/// </summary>
		private static string LastUpdateTimeAttributeValue(XAttribute attribute)
		{
			if (attribute == null) return null;

			DateTime time;
			
			return !DateTime.TryParse(attribute.Value, out time) ? null : time.ToString("g");
		}
	}
	}
