// Stand-in for the crypto library's SBMath unit: the forms the public-key units call.
namespace SBMath
{
	public partial class __Global
	{
		/// <summary>C = A + B for a small B.</summary>
		public static void LAdd(TLInt A, uint B, ref TLInt C) { Put(ref C, A.ToBig() + B); }

		/// <summary>C = A - B for a small B.</summary>
		public static void LSub(TLInt A, uint B, ref TLInt C) { Put(ref C, A.ToBig() - B); }
	}
}
