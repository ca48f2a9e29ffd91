/*
 * Builds Categories from each child of the categories element, taking its text as Description and
 * its id attribute as CategorytId; if the root, response or categories node is missing, Categories
 * stays null.
 */
using System;
using System.Linq;
using System.Xml.Linq;

using Yandex.Money.API.Interfaces;
using Yandex.Money.API.DTO;
using System.Collections.Generic;

namespace Yandex.Money.API.Methods.Payments
	{
	public class CategoriesResponse : YmResponse
	{
		public List<ShopsCategory> Categories{ get; private set; }

		protected override void ProcessRequestSpecificData(XDocument xml)
		{
			if (xml.Root == null)
				return;

			var response = xml.Root.Element(ResponseNode);
			if (response == null)
				return;

			var categoriesContainer = response.Element("categories");
			if (categoriesContainer == null)
				return;

			// int.Parse throws if an id attribute is absent (null) or not an integer, so one
			// malformed item fails the whole parse.
			Categories = categoriesContainer.Elements().Select(x => new ShopsCategory
										{
											Description = x.Value,
											CategorytId = int.Parse(AttributeValue(x.Attribute("id"))),
										}).ToList();
		}

    private static string AttributeValue(XAttribute attribute)
    {
      return attribute == null ? null : attribute.Value;
    }
	}
	}
