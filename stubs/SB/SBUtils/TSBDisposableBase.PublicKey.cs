// Stand-in for the crypto library's TSBDisposableBase: the name the public-key classes read the disposed flag under.
namespace SBUtils
{
	public partial class TSBDisposableBase
	{
		protected bool FDisposed { get { return em; } }
	}
}
