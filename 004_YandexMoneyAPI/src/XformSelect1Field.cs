using System.Collections.Generic;
using System.Linq;

namespace Yandex.Money.API
{
	/// <summary>
	/// A choice of one of several items; its value is the selected item's value.
	/// </summary>
	public class XformSelect1Field : XformField
	{
		public XformSelect1Field(IEnumerable<XformChoiceItem> items, XformFieldRole role)
		{
			Choice = new XformChoice(items.ToList());
			Role = role;
			foreach (var item in Choice.Items)
				item.PropertyChanged += (s, e) => ItemChanged((XformChoiceItem)s);
		}

		public XformChoice Choice { get; private set; }

		public XformFieldRole Role { get; private set; }

		public override string Value
		{
			get
			{
				var selected = Choice.Items.FirstOrDefault(x => x.IsSelected);
				return selected != null ? selected.Value : null;
			}
			set
			{
				foreach (var item in Choice.Items)
					item.IsSelected = item.Value == value;
			}
		}

		/// <summary>
		/// Selects the item the form marks as selected, else the first one.
		/// </summary>
		public void SetDefaultSelection()
		{
			var item = Choice.Items.FirstOrDefault(x => x.IsSelected) ?? Choice.Items.FirstOrDefault();
			if (item != null)
				item.IsSelected = true;
		}

		public override bool CheckValue()
		{
			return State != XformFieldState.Normal || !Required || Value != null;
		}

		private void ItemChanged(XformChoiceItem item)
		{
			if (item.IsSelected)
			{
				foreach (var other in Choice.Items.Where(x => x != item))
					other.IsSelected = false;
			}
			OnPropertyChanged("Value");
		}
	}
}
