// Stand-in for the crypto library's SBPEM unit: the boundary line starts of a PEM block.
namespace SBPEM
{
	public partial class __Global
	{
		static readonly byte[] BeginLine = SBUtils.__Global.BytesOfString("-----BEGIN ");
		static readonly byte[] EndLine = SBUtils.__Global.BytesOfString("-----END ");
	}
}
