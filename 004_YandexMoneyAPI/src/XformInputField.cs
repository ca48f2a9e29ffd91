using System.Globalization;

namespace Yandex.Money.API
{
	/// <summary>
	/// A text or number input; a number is sent with a '.' separator, and a sum or price must be above zero.
	/// </summary>
	public class XformInputField : XformField
	{
		public XformInputField(XformFieldType xformFieldType, XformFieldRole role)
		{
			XformFieldType = xformFieldType;
			Role = role;
		}

		public XformFieldType XformFieldType { get; private set; }

		public XformFieldRole Role { get; private set; }

		public override bool CheckValue()
		{
			if (State != XformFieldState.Normal)
				return true;
			if (string.IsNullOrEmpty(Value))
				return !Required && Role == XformFieldRole.Unknown;
			if (MaxLength > 0 && Value.Length > MaxLength)
				return false;
			if (XformFieldType != XformFieldType.Number && Role == XformFieldRole.Unknown)
				return true;
			decimal number;
			return decimal.TryParse(SumUtils.NormalizeSumString(Value), out number) && (Role == XformFieldRole.Unknown || number > 0);
		}

		public override void CollectValues(System.Collections.Generic.Dictionary<string, string> values)
		{
			decimal number;
			if (XformFieldType == XformFieldType.Number && !string.IsNullOrEmpty(Bind) && decimal.TryParse(SumUtils.NormalizeSumString(Value), out number))
				values[Bind] = number.ToString(CultureInfo.InvariantCulture);
			else
				base.CollectValues(values);
		}
	}
}
