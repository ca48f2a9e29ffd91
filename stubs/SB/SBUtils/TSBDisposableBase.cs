// Stand-in for the crypto library's SBUtils unit: the other names under which the files read TSBDisposableBase's disposed flag.
namespace SBUtils
{
	public partial class TSBDisposableBase
	{
		protected bool Destroying { get { return em; } }

		protected bool FDestroyed { get { return em; } }

		protected bool Disposed { get { return em; } }

		protected bool disposed_ { get { return em; } }

		protected bool IsDisposed { get { return em; } }

		protected bool IsDestroying() { return em; }
	}
}
