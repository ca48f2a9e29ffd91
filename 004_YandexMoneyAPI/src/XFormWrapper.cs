using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Yandex.Money.API
{
	/// <summary>
	/// A shop's payment form as get-showcase sends it: an xforms element holding group, input and select1
	/// elements (attributes bind, label, hint, type, role, required, maxlength, state, value; select1 items
	/// with value, label, selected).
	/// </summary>
	public class XFormWrapper
	{
		public XFormWrapper(XElement xforms)
		{
			Fields = xforms.Elements().Select(XformField.Create).Where(x => x != null).ToList();
		}

		public List<XformField> Fields { get; private set; }

		public bool CheckAllValues()
		{
			return Fields.All(x => x.CheckValue());
		}

		/// <summary>
		/// The request-payment parameters: every field's name and value, hidden ones included.
		/// </summary>
		public Dictionary<string, string> GetAllValues()
		{
			var values = new Dictionary<string, string>();
			foreach (var field in Fields)
				field.CollectValues(values);
			return values;
		}

		/// <summary>
		/// Fills each field whose parameter name (Bind) the values hold, in groups too (a repeated payment's form).
		/// </summary>
		public void SetAllValues(Dictionary<string, string> values)
		{
			if (values != null)
				SetValues(Fields, values);
		}

		private static void SetValues(IEnumerable<XformField> fields, Dictionary<string, string> values)
		{
			foreach (var field in fields)
			{
				var group = field as XformGroupField;
				string value;
				if (group != null)
					SetValues(group.Childs, values);
				else if (field.Bind != null && values.TryGetValue(field.Bind, out value))
					field.Value = value;
			}
		}
	}
}
