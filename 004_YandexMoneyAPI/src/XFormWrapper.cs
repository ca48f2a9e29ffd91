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
	}
}
