using System.Collections.Generic;

namespace Yandex.Money.API
{
	/// <summary>
	/// The choices of a select1 field.
	/// </summary>
	public class XformChoice
	{
		public XformChoice(List<XformChoiceItem> items)
		{
			Items = items;
		}

		public List<XformChoiceItem> Items { get; private set; }
	}
}
