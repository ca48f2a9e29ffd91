// Stand-in for the crypto library's SBUtils unit: the rest of TSBDisposableObjectList (ownership field, Dispose).
namespace SBUtils
{
	public partial class TSBDisposableObjectList
	{
		protected bool FOwnsObjects;

		public void Dispose()
		{
			Clear();
		}
	}
}
