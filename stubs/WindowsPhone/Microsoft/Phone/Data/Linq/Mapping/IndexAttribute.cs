// Stands in for Microsoft.Phone.Data.Linq.Mapping.IndexAttribute (the phone's local database).
using System;

namespace Microsoft.Phone.Data.Linq.Mapping
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IndexAttribute : Attribute
	{
		public string Name { get; set; }

		public string Columns { get; set; }

		public bool IsUnique { get; set; }
	}
}
