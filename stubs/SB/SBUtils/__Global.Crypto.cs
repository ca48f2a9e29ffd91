// Stand-in for the crypto library's SBUtils unit: small crypto helpers (SHA-1 start values, DSA signature blobs).
using System;

namespace SBUtils
{
	public partial class __Global
	{
		public static uint GetC1() { return 0x67452301; }

		public static uint GetC2() { return 0xC3D2E1F0; }

		static byte[] DerInteger(byte[] V)
		{
			V = TrimLeadingZeros(V ?? EmptyBuffer);
			if (V.Length == 0) V = new byte[1];
			if ((V[0] & 0x80) != 0) V = SBConcatBuffers(new byte[1], V);
			return SBConcatBuffers(new byte[] { 2 }, DerLength(V.Length), V);
		}

		static byte[] DerLength(int L)
		{
			if (L < 0x80) return new byte[] { (byte)L };
			return TrimLeadingZeros(GetByteArrayFromDWordBE((uint)L)) is byte[] b ? SBConcatBuffers(new byte[] { (byte)(0x80 | b.Length) }, b) : null;
		}

		/// <summary>DER SEQUENCE { INTEGER R, INTEGER S }; false with BlobSize set to the size needed when Blob is too small.</summary>
		public static bool EncodeDSASignature(byte[] R, byte[] S, ref byte[] Blob, ref int BlobSize)
		{
			byte[] body = SBConcatBuffers(DerInteger(R), DerInteger(S));
			byte[] res = SBConcatBuffers(new byte[] { 0x30 }, DerLength(body.Length), body);
			if (BlobSize < res.Length || Length(Blob) < res.Length)
			{
				BlobSize = res.Length;
				return false;
			}
			Array.Copy(res, 0, Blob, 0, res.Length);
			BlobSize = res.Length;
			return true;
		}

		static bool DerRead(byte[] B, ref int Pos, byte Tag, out int Len)
		{
			Len = 0;
			if (Pos + 2 > B.Length || B[Pos] != Tag) return false;
			Pos++;
			int l = B[Pos++];
			if ((l & 0x80) != 0)
			{
				int n = l & 0x7F; l = 0;
				if (n > 4 || Pos + n > B.Length) return false;
				for (int i = 0; i < n; i++) l = (l << 8) | B[Pos++];
			}
			Len = l;
			return Pos + l <= B.Length;
		}

		/// <summary>Reads R and S from a DER signature; false with the sizes set when the buffers are too small.</summary>
		public static bool DecodeDSASignature(byte[] Blob, ref byte[] R, ref int RSize, ref byte[] S, ref int SSize)
		{
			int pos = 0, len;
			if (Blob == null || !DerRead(Blob, ref pos, 0x30, out len)) return false;
			if (!DerRead(Blob, ref pos, 2, out len)) return false;
			byte[] r = TrimLeadingZeros(Copy(Blob, pos, len)); pos += len;
			if (!DerRead(Blob, ref pos, 2, out len)) return false;
			byte[] s = TrimLeadingZeros(Copy(Blob, pos, len));
			if (RSize < r.Length || SSize < s.Length || Length(R) < r.Length || Length(S) < s.Length)
			{
				RSize = r.Length; SSize = s.Length;
				return false;
			}
			Array.Copy(r, 0, R, 0, r.Length); RSize = r.Length;
			Array.Copy(s, 0, S, 0, s.Length); SSize = s.Length;
			return true;
		}
	}
}
