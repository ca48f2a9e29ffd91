using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;

namespace Yandex.Money.API
{
	/// <summary>
	/// One control of a shop's payment form (xforms): its parameter name (Bind), label, hint, state and value.
	/// </summary>
	public abstract class XformField : INotifyPropertyChanged
	{
		private string _value;

		public string Bind { get; protected set; }

		public string Label { get; protected set; }

		public string Hint { get; protected set; }

		public XformFieldState State { get; protected set; }

		public bool Required { get; protected set; }

		public int MaxLength { get; protected set; }

		public virtual string Value
		{
			get { return _value; }
			set
			{
				if (_value == value)
					return;
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Whether the value can be sent; hidden and disabled fields always can.
		/// </summary>
		public abstract bool CheckValue();

		/// <summary>
		/// Adds the field's parameters (name and value) to <paramref name="values"/>.
		/// </summary>
		public virtual void CollectValues(Dictionary<string, string> values)
		{
			if (!string.IsNullOrEmpty(Bind) && Value != null)
				values[Bind] = Value;
		}

		/// <summary>
		/// Builds the field for an element of the form: group, input or select1; other elements give null.
		/// </summary>
		public static XformField Create(XElement element)
		{
			XformField field;
			switch (element.Name.LocalName)
			{
				case "group":
					field = new XformGroupField(element.Elements().Select(Create).Where(x => x != null).ToList());
					break;
				case "input":
					field = new XformInputField((string)element.Attribute("type") == "number" ? XformFieldType.Number : XformFieldType.String, Role((string)element.Attribute("role")));
					break;
				case "select1":
					field = new XformSelect1Field(element.Elements("item").Select(x => new XformChoiceItem((string)x.Attribute("value"), (string)x.Attribute("label"), (string)x.Attribute("selected") == "true")), Role((string)element.Attribute("role")));
					break;
				default:
					return null;
			}
			int maxLength;
			field.Bind = (string)element.Attribute("bind");
			field.Label = (string)element.Attribute("label");
			field.Hint = (string)element.Attribute("hint");
			field.Required = (string)element.Attribute("required") == "true";
			field.MaxLength = int.TryParse((string)element.Attribute("maxlength"), out maxLength) ? maxLength : 0;
			switch ((string)element.Attribute("state"))
			{
				case "hidden":
					field.State = XformFieldState.Hidden;
					break;
				case "disabled":
					field.State = XformFieldState.Disabled;
					break;
			}
			if (element.Attribute("value") != null)
				field.Value = (string)element.Attribute("value");
			return field;
		}

		private static XformFieldRole Role(string role)
		{
			switch (role)
			{
				case "sum":
					return XformFieldRole.Sum;
				case "price":
					return XformFieldRole.Price;
			}
			return XformFieldRole.Unknown;
		}
	}
}
