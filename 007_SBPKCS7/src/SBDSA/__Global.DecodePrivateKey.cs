/*
 * Parses a DER-encoded DSA private key into caller buffers for p, q, g, y and x. DecodePrivateKey
 * first tries the six-INTEGER layout and falls back to a PrivateKeyInfo-style layout only if the
 * first attempt throws. The fallback layout holds the parameters plus an octet-wrapped x, and y is
 * recomputed from them. Both parsers treat each size argument the same way: it carries the
 * caller's capacity in and the needed length out. Leading zero bytes of INTEGER contents are
 * stripped, and bytes are copied only when every capacity suffices. A false result with nonzero
 * sizes therefore tells the caller to reallocate and call again.
 */
using SBUtils;
using SBConstants;
using SBASN1Tree;

namespace SBDSA
{
	public partial class __Global
	{
		/// <summary>
		/// A false result from the classic parser is returned as it is, without trying the JKS
		/// parser. Only an exception moves on to the fallback, and a second exception zeroes every
		/// size.
		/// </summary>
		public static bool DecodePrivateKey(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
		{
			bool Result;
			try
			{
				Result = DecodePrivateKeyClassic(Buffer, P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize);
			}
			catch
			{
				try
				{
					Result = DecodePrivateKeyJKS(Buffer, P, ref PSize, ref Q, ref QSize, ref G, ref GSize, ref Y, ref YSize, ref X, ref XSize);
				}
				catch
				{
					Result = false;
					PSize = 0;
					QSize = 0;
					GSize = 0;
					YSize = 0;
					XSize = 0;
				}
			}
			return Result;
		}

		/// <summary>
		/// Accepts only a SEQUENCE (48) of exactly six primitive INTEGERs (tag 2): version, p, q,
		/// g, y and x. Any mismatch throws, so DecodePrivateKey can fall back to the other layout.
		/// </summary>
		internal static bool DecodePrivateKeyClassic(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
		{
			SBASN1Tree.TElASN1ConstrainedTag Asn1, Tag;
			int i, IDiff1, IDiff2, IDiff3, IDiff4, IDiff5;
			byte[] ABuf;
			bool Result = false;

			Asn1 = new SBASN1Tree.TElASN1ConstrainedTag();
			if (!Asn1.LoadFromBuffer(Buffer))
				throw new SBUtils.EZalreNoError("");
			if (Asn1.Count < 1 || Asn1.GetField(0).TagId != 48 || !Asn1.GetField(0).IsConstrained)
				throw new SBUtils.EZalreNoError("");
			Tag = Asn1.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (Tag.Count != 6)
				throw new SBUtils.EZalreNoError("");
			for (i = 0; i <= 5; i ++)
				if (Tag.GetField(i).TagId != 2 || Tag.GetField(i).IsConstrained)
					throw new SBUtils.EZalreNoError("");

			// The version integer must be the single byte 0. Any other content, including a longer
			// zero encoding, is rejected.
			ABuf = (Tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
			if (ABuf.Length != 1 || ABuf[0] != 0)
				throw new SBUtils.EZalreNoError("");

			// The capacity test allows one byte less than the content length, because a leading
			// 0x00 sign byte will be dropped. Example: a p stored as 129 bytes beginning with 0x00
			// needs a PSize of at least 128.
			if ((PSize < (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length - 1) ||
				(QSize < (Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length - 1) ||
				(GSize < (Tag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length - 1) ||
				(YSize < (Tag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content.Length - 1) ||
				(XSize < (Tag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content.Length - 1))
				Result = false;
			else
				Result = true;
			// Sizes are overwritten with the required lengths whether or not the capacities
			// sufficed, so a false result still reports what to allocate.
			PSize = (Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			QSize = (Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			GSize = (Tag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			YSize = (Tag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			XSize = (Tag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content.Length;
			// An INTEGER with a leading zero byte is read from offset 1: IDiff is the source
			// offset, and the size shrinks by one. Empty content would throw here and send the
			// input to the JKS parser.
			if ((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content[0] == 0)
			{
				IDiff1 = 1;
				PSize--;
			}
			else
				IDiff1 = 0;
			if ((Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content[0] == 0)
			{
				IDiff2 = 1;
				QSize--;
			}
			else
				IDiff2 = 0;
			if ((Tag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content[0] == 0)
			{
				IDiff3 = 1;
				GSize--;
			}
			else
				IDiff3 = 0;
			if ((Tag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content[0] == 0)
			{
				IDiff4 = 1;
				YSize--;
			}
			else
				IDiff4 = 0;
			if ((Tag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content[0] == 0)
			{
				IDiff5 = 1;
				XSize--;
			}
			else
				IDiff5 = 0;
			// Copying happens only when every buffer passed the capacity test, so no output is
			// partly written.
			if (Result)
			{
				SBUtils.__Global.Move((Tag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content, IDiff1, P, 0, PSize);
				SBUtils.__Global.Move((Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content, IDiff2, Q, 0, QSize);
				SBUtils.__Global.Move((Tag.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content, IDiff3, G, 0, GSize);
				SBUtils.__Global.Move((Tag.GetField(4) as SBASN1Tree.TElASN1SimpleTag).Content, IDiff4, Y, 0, YSize);
				SBUtils.__Global.Move((Tag.GetField(5) as SBASN1Tree.TElASN1SimpleTag).Content, IDiff5, X, 0, XSize);
			}
			return Result;
		}

		/// <summary>
		/// Accepts SEQUENCE{INTEGER, SEQUENCE{OID, SEQUENCE{p, q, g}}, OCTET STRING}, where the OID
		/// must equal SB_OID_DSA and the octet string holds one DER INTEGER x. y is not stored in
		/// this layout, so it is rebuilt as g^x mod p.
		/// </summary>
		internal static bool DecodePrivateKeyJKS(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
		{
			SBASN1Tree.TElASN1ConstrainedTag Asn1, Tag, KeyInfo, XTag;
			byte[] PBuf, QBuf, GBuf, XBuf, Tmp = default;
			SBMath.TLInt BigP, BigG, BigX, BigRes;
			int IDiff1, IDiff2, IDiff3, IDiff4, IDiff5;

			bool Result = false;

			Asn1 = new SBASN1Tree.TElASN1ConstrainedTag();
			if (!Asn1.LoadFromBuffer(Buffer))
				throw new SBUtils.EZalreNoError("");
			if (Asn1.Count < 1 || Asn1.GetField(0).TagId != 48 || !Asn1.GetField(0).IsConstrained)
				throw new SBUtils.EZalreNoError("");
			Tag = Asn1.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;
			if (Tag.Count != 3 || !Tag.GetField(0).CheckType(2, false) ||
				!Tag.GetField(1).CheckType(48, true) || !Tag.GetField(2).CheckType(4, false))
				throw new SBUtils.EZalreNoError("");
			KeyInfo = Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
			if (KeyInfo.Count != 2 || !KeyInfo.GetField(0).CheckType(6, false) ||
				!KeyInfo.GetField(1).CheckType(48, true))
				throw new SBUtils.EZalreNoError("");
			if (!SBUtils.__Global.CompareContent((KeyInfo.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content, SBConstants.__Global.SB_OID_DSA))
				throw new SBUtils.EZalreNoError("");
			KeyInfo = KeyInfo.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag;
			if (KeyInfo.Count != 3 || !KeyInfo.GetField(0).CheckType(2, false) ||
				!KeyInfo.GetField(1).CheckType(2, false) || !KeyInfo.GetField(2).CheckType(2, false))
				throw new SBUtils.EZalreNoError("");

			// The inner sequence is ordered p, q, g, and reading indexes 0, 1 and 2 is what keeps
			// q and g apart.
			PBuf = (KeyInfo.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
			GBuf = (KeyInfo.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
			QBuf = (KeyInfo.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;

			// Tmp first holds the octet-string bytes, which are parsed as a nested ASN.1 tree. It
			// is reused later for the computed y.
			Tmp = (Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
			XTag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!XTag.LoadFromBuffer(Tmp, 0, Tmp != null ? Tmp.Length : 0))
					throw new SBUtils.EZalreNoError("");
				if (XTag.Count != 1 || !XTag.GetField(0).CheckType(2, false))
					throw new SBUtils.EZalreNoError("");
				XBuf = (XTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
			}
			finally
			{
				// The nested tree is freed whether or not parsing succeeded.
				object tempObject = 
					XTag;
					SBUtils.__Global.FreeAndNil(ref tempObject);
				XTag = tempObject as SBASN1Tree.TElASN1ConstrainedTag;
			}

			// Here sizes are compared with the full content lengths, leading zeros included. y's
			// capacity is measured against p's length, since y is reduced mod p.
			if ((PSize < (PBuf != null ? PBuf.Length : 0)) || (QSize < (QBuf != null ? QBuf.Length : 0)) ||
				(GSize < (GBuf != null ? GBuf.Length : 0)) || (YSize < (PBuf != null ? PBuf.Length : 0)) ||
				(XSize < (XBuf != null ? XBuf.Length : 0)))
				Result = false;
			else
				Result = true;
			// As in the classic parser, needed lengths are reported even on failure. YSize starts
			// at p's length and is narrowed once y is computed.
			PSize = PBuf != null ? PBuf.Length : 0;
			QSize = QBuf != null ? QBuf.Length : 0;
			GSize = GBuf != null ? GBuf.Length : 0;
			YSize = PBuf != null ? PBuf.Length : 0;
			XSize = XBuf != null ? XBuf.Length : 0;
			if (Result)
			{
				SBMath.__Global.LCreate(out BigP);
				SBMath.__Global.LCreate(out BigX);
				SBMath.__Global.LCreate(out BigG);
				SBMath.__Global.LCreate(out BigRes);
				try
				{
					// Conversion uses the untrimmed lengths, so a leading zero byte adds nothing
					// to the value.
					SBUtils.__Global.PointerToLInt(ref BigG, GBuf, 0, GSize);
					SBUtils.__Global.PointerToLInt(ref BigX, XBuf, 0, XSize);
					SBUtils.__Global.PointerToLInt(ref BigP, PBuf, 0, PSize);

					SBMath.__Global.LMModPower(BigG, BigX, BigP, ref BigRes, null, null, false);
					// BigRes.Length counts 32-bit digits, so Length * 4 bytes is the starting
					// buffer. LIntToPointer updates YSize by ref, and Tmp is then resized to that
					// value.
					YSize = BigRes.Length * 4;
					SBUtils.__Global.SetLength(ref Tmp, YSize);
					SBUtils.__Global.LIntToPointer(BigRes, ref Tmp, 0, ref YSize);
					SBUtils.__Global.SetLength(ref Tmp, YSize);
				}
				finally
				{
					SBMath.__Global.LDestroy(ref BigP);
					SBMath.__Global.LDestroy(ref BigX);
					SBMath.__Global.LDestroy(ref BigG);
					SBMath.__Global.LDestroy(ref BigRes);
				}

				// Leading-zero stripping is repeated for all five values, including the freshly
				// computed y held in Tmp.
				if (PBuf[0] == 0)
				{
					IDiff1 = 1;
					PSize--;
				}
				else
					IDiff1 = 0;
				if (QBuf[0] == 0)
				{
					IDiff2 = 1;
					QSize--;
				}
				else
					IDiff2 = 0;
				if (GBuf[0] == 0)
				{
					IDiff3 = 1;
					GSize--;
				}
				else
					IDiff3 = 0;
				if (Tmp[0] == 0)
				{
					IDiff4 = 1;
					YSize--;
				}
				else
					IDiff4 = 0;
				if (XBuf[0] == 0)
				{
					IDiff5 = 1;
					XSize--;
				}
				else
					IDiff5 = 0;
				SBUtils.__Global.Move(PBuf, IDiff1, P, 0, PSize);
				SBUtils.__Global.Move(QBuf, IDiff2, Q, 0, QSize);
				SBUtils.__Global.Move(GBuf, IDiff3, G, 0, GSize);
				SBUtils.__Global.Move(Tmp, IDiff4, Y, 0, YSize);
				SBUtils.__Global.Move(XBuf, IDiff5, X, 0, XSize);
			}
			return Result;
		}
	}
}
