// Stands in for System.Data.Linq.Mapping.TableAttribute (the phone's local database).
namespace System.Data.Linq.Mapping
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class TableAttribute : Attribute
	{
		public string Name { get; set; }
	}
}
