using System.ComponentModel;

namespace Yandex.Money.API
{
	/// <summary>
	/// One choice of a select1 field.
	/// </summary>
	public class XformChoiceItem : INotifyPropertyChanged
	{
		private bool _isSelected;

		public XformChoiceItem(string value, string label, bool isSelected)
		{
			Value = value;
			Label = label;
			_isSelected = isSelected;
		}

		public string Value { get; private set; }

		public string Label { get; private set; }

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				if (_isSelected == value)
					return;
				_isSelected = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public override string ToString()
		{
			return Label;
		}
	}
}
