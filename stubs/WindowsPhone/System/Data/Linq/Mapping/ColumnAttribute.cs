// Stands in for System.Data.Linq.Mapping.ColumnAttribute (the phone's local database).
namespace System.Data.Linq.Mapping
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ColumnAttribute : Attribute
	{
		public bool IsPrimaryKey { get; set; }

		public bool CanBeNull { get; set; }

		public bool IsVersion { get; set; }
	}
}
