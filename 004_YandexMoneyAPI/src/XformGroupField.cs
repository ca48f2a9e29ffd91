using System.Collections.Generic;
using System.Linq;

namespace Yandex.Money.API
{
	/// <summary>
	/// A labelled group of fields; it holds no value of its own.
	/// </summary>
	public class XformGroupField : XformField
	{
		public XformGroupField(List<XformField> childs)
		{
			Childs = childs;
		}

		public List<XformField> Childs { get; private set; }

		public override bool CheckValue()
		{
			return Childs.All(x => x.CheckValue());
		}

		public override void CollectValues(Dictionary<string, string> values)
		{
			foreach (var child in Childs)
				child.CollectValues(values);
		}
	}
}
