// Stands in for System.Data.Linq.ITable (the phone's local database).
namespace System.Data.Linq
{
	public interface ITable
	{
		void Attach(DataContext context);

		void Submit();
	}
}
