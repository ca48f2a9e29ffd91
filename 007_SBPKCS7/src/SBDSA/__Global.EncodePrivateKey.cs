/*
 * Builds a DER SEQUENCE of version 0 followed by p, q, g, y and x as INTEGERs, and serializes it
 * into OutBuffer. This is the same six-field layout that DecodePrivateKeyClassic reads back.
 */
using SBUtils;
using SBASN1Tree;

namespace SBDSA
{
	public partial class __Global
	{			

		public static bool EncodePrivateKey(byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] X, ref byte[] OutBuffer, ref int OutSize)
		{
			SBASN1Tree.TElASN1ConstrainedTag Asn1;
			SBASN1Tree.TElASN1SimpleTag Tag;

			Asn1 = new SBASN1Tree.TElASN1ConstrainedTag();
			Asn1.TagId = 48;
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			Tag.TagId = 2;
			// The version is written as a single 0x00 byte, which is exactly what the classic
			// decoder requires.
			Tag.Content = new byte[] { 0 };
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			// Field order matters, because decoders read p, q, g, y and x by position.
			SBASN1Tree.__Global.asymWriteInteger(Tag, P);
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SBASN1Tree.__Global.asymWriteInteger(Tag, Q);
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SBASN1Tree.__Global.asymWriteInteger(Tag, G);
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SBASN1Tree.__Global.asymWriteInteger(Tag, Y);
			Tag = Asn1.GetField(Asn1.AddField(false)) as SBASN1Tree.TElASN1SimpleTag;
			SBASN1Tree.__Global.asymWriteInteger(Tag, X);
			return Asn1.SaveToBuffer(ref OutBuffer, ref OutSize);
		}
	}
}
