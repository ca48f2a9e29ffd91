/*
 * Computes message digests, HMACs, UMAC tags, a combined MD5-plus-SHA-1 digest and CRC32 checksums
 * through one object chosen by an integer algorithm identifier. The constructor checks the
 * identifier, decides whether HMAC wrapping applies, stores the key and calls InitializeDigest.
 * Update passes bytes or stream contents to UpdateDigest, and Finish runs FinalizeDigest and
 * returns the stored result. All three private steps switch on FAlgorithm and work on
 * per-algorithm context fields, some of which related algorithms share. Reset starts a new
 * computation with the same algorithm and key, and Clone copies the running state so two
 * computations can branch from a common prefix.
 */
using System;
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBMD;
using SBSHA;
using SBSHA2;
using SBCRC;
using SBRIPEMD;
using SBUMAC;
using SBUtils;
using static SBUtils.__Global;
using static SBMD.__Global;
using static SBSHA.__Global;
using static SBSHA2.__Global;
using static SBCRC.__Global;
using static SBRIPEMD.__Global;

namespace SBCryptoProvBuiltInHash
{

	/// <summary>
	/// Holds one running computation at a time; which context field matters depends on FAlgorithm,
	/// and the others stay unused or are only initialized.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElBuiltInHashFunction : TSBDisposableBase
	{
		/// <summary>
		/// Algorithm identifiers that every switch below compares against FAlgorithm; OID lookups
		/// are checked against SB_ALGORITHM_UNKNOWN.
		/// </summary>
		private const int SB_ALGORITHM_DGST_SHA1 = 28929;
		private const int SB_ALGORITHM_DGST_MD5 = 28930;
		private const int SB_ALGORITHM_DGST_MD2 = 28931;
		private const int SB_ALGORITHM_DGST_SHA256 = 28932;
		private const int SB_ALGORITHM_DGST_SHA384 = 28933;
		private const int SB_ALGORITHM_DGST_SHA512 = 28934;
		private const int SB_ALGORITHM_DGST_SHA224 = 28935;
		private const int SB_ALGORITHM_DGST_RIPEMD160 = 28937;
		private const int SB_ALGORITHM_CS_CRC32 = 28938;
		private const int SB_ALGORITHM_DGST_STRONG = 28939;
		private const int SB_ALGORITHM_MAC_HMACSHA1 = 29441;
		private const int SB_ALGORITHM_MAC_HMACSHA224 = 29442;
		private const int SB_ALGORITHM_MAC_HMACSHA256 = 29443;
		private const int SB_ALGORITHM_MAC_HMACSHA384 = 29444;
		private const int SB_ALGORITHM_MAC_HMACSHA512 = 29445;
		private const int SB_ALGORITHM_MAC_HMACMD5 = 29446;
		private const int SB_ALGORITHM_MAC_HMACRIPEMD = 29447;
		private const int SB_ALGORITHM_MAC_UMAC32 = 29456;
		private const int SB_ALGORITHM_MAC_UMAC64 = 29457;
		private const int SB_ALGORITHM_MAC_UMAC96 = 29458;
		private const int SB_ALGORITHM_MAC_UMAC128 = 29459;
		private const int SB_ALGORITHM_UNKNOWN = 32767;

		/// <summary>
		/// Selected algorithm, set at construction; every switch below dispatches on it.
		/// </summary>
		private int FAlgorithm;
		private TMD2Context FCtxMD2;
		private TMD5Context FCtxMD5;
		private TSHA1Context FCtxSHA1;
		/// <summary>
		/// Shared by SHA-224 and SHA-256, which differ here only in their initialize, hash and
		/// finalize calls.
		/// </summary>
		private TSHA256Context FCtxSHA256;
		/// <summary>
		/// Shared by SHA-384 and SHA-512 in the same way.
		/// </summary>
		private TSHA512Context FCtxSHA512;
		private TRMD160Context FCtxRMD160;
		/// <summary>
		/// Running CRC32 value, started at 0 and passed back into each CRC32 call so that chunks
		/// chain together.
		/// </summary>
		private uint FCRC32;
		/// <summary>
		/// Result of the last FinalizeDigest, which Finish returns.
		/// </summary>
		private byte[] FDigest;
		private TElCustomCryptoKey FKeyMaterial;
		/// <summary>
		/// True only for HMAC algorithms; the constructor excludes the UMAC ids.
		/// </summary>
		private bool FUseHMAC;
		/// <summary>
		/// HMAC block size in bytes, set in InitializeDigest: 128 for HMAC-SHA384 and HMAC-SHA512,
		/// 64 for the others.
		/// </summary>
		private int FHMACBlockSize;
		/// <summary>
		/// UMAC context, built anew by each InitializeDigest for a UMAC id and released on Dispose.
		/// </summary>
		private TElUMAC FCtxUMAC;

		/// <summary>
		/// Starts a computation. For HMAC it prepares the key and absorbs the inner pad, and in
		/// every case it resets the context that FAlgorithm selects. Parameters is accepted but not
		/// read.
		/// </summary>
		private void InitializeDigest(TElCPParameters Parameters = null)
		{
			byte[] HMACBuf = null;
			TMessageDigest128 Digest128;
			TMessageDigest160 Digest160;
			TMessageDigest224 Digest224;
			TMessageDigest256 Digest256;
			TMessageDigest384 Digest384;
			TMessageDigest512 Digest512;
			byte[] KeyBuf;
			object UMACObj;
			try
			{
				if (FUseHMAC)
				{
					if ((FAlgorithm == SB_ALGORITHM_MAC_HMACSHA384) || (FAlgorithm == SB_ALGORITHM_MAC_HMACSHA512))
						FHMACBlockSize = 128;
					else
						FHMACBlockSize = 64;
					// The type check also fails for a null key, so HMAC without key material
					// raises this error.
					if (!(FKeyMaterial is TElBuiltInMACKey))
						throw new EElHashFunctionError("Invalid key material");
					int i;
					// A null key value counts as empty. A key longer than the block is first
					// hashed with the same algorithm: for example, a 100-byte HMAC-SHA256 key
					// exceeds 64 bytes and becomes its 32-byte SHA-256 digest.
					if ((FKeyMaterial.Value != null ? FKeyMaterial.Value : new byte[0]).Length > FHMACBlockSize)
					{
						KeyBuf = CloneArray(FKeyMaterial.Value);
						switch (FAlgorithm)
						{
							case SB_ALGORITHM_MAC_HMACMD5:
								Digest128 = HashMD5(KeyBuf, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray128(Digest128);
								break;
							case SB_ALGORITHM_MAC_HMACSHA1:
								Digest160 = HashSHA1(KeyBuf, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray160(Digest160);
								break;
							case SB_ALGORITHM_MAC_HMACSHA224:
								Digest224 = HashSHA224(KeyBuf, 0, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray224(Digest224);
								break;
							case SB_ALGORITHM_MAC_HMACSHA256:
								Digest256 = HashSHA256(KeyBuf, 0, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray256(Digest256);
								break;
							case SB_ALGORITHM_MAC_HMACSHA384:
								Digest384 = HashSHA384(KeyBuf, 0, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray384(Digest384);
								break;
							case SB_ALGORITHM_MAC_HMACSHA512:
								Digest512 = HashSHA512(KeyBuf, 0, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray512(Digest512);
								break;
							case SB_ALGORITHM_MAC_HMACRIPEMD:
								Digest160 = HashRMD160(KeyBuf, (uint)(KeyBuf != null ? KeyBuf : new byte[0]).Length);
								KeyBuf = DigestToByteArray160(Digest160);
								break;
							default:
								throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
						}
						// The shortened key is written back into the caller's key object because
						// FinalizeDigest builds the outer pad from FKeyMaterial.Value and must use
						// the same key as the inner pad.
						FKeyMaterial.Value = CloneArray(KeyBuf);
					}
					else
						KeyBuf = CloneArray(FKeyMaterial.Value);
					// Inner pad: the block is filled with 0x36 and the key is XORed over its first
					// bytes, so the tail stays 0x36 as if the key were zero-padded. KeyBuf is
					// never longer than the block at this point, which keeps the index in range.
					SetLength(ref HMACBuf, FHMACBlockSize);
					FillChar(HMACBuf, FHMACBlockSize, 0x36, (byte)0);
					for (i = 0; i <= (KeyBuf != null ? KeyBuf : new byte[0]).Length - 1; i++)
						HMACBuf[i] = (byte)(HMACBuf[i] ^ KeyBuf[i]);
				}
				// Plain digests only reset their context, while the HMAC variants reset it and
				// then hash the inner pad so that Update data follows the pad.
				switch (FAlgorithm)
				{
					case SB_ALGORITHM_DGST_MD2:
						InitializeMD2(ref FCtxMD2);
						break;
					case SB_ALGORITHM_DGST_MD5:
						InitializeMD5(ref FCtxMD5);
						break;
					case SB_ALGORITHM_DGST_SHA1:
						InitializeSHA1(ref FCtxSHA1);
						break;
					case SB_ALGORITHM_DGST_SHA224:
						InitializeSHA224(ref FCtxSHA256);
						break;
					case SB_ALGORITHM_DGST_SHA256:
						InitializeSHA256(ref FCtxSHA256);
						break;
					case SB_ALGORITHM_DGST_SHA512:
						InitializeSHA512(ref FCtxSHA512);
						break;
					case SB_ALGORITHM_DGST_SHA384:
						InitializeSHA384(ref FCtxSHA512);
						break;
					case SB_ALGORITHM_DGST_RIPEMD160:
						InitializeRMD160(ref FCtxRMD160);
						break;
					case SB_ALGORITHM_MAC_HMACMD5:
						InitializeMD5(ref FCtxMD5);
						HashMD5(ref FCtxMD5, HMACBuf, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACSHA1:
						InitializeSHA1(ref FCtxSHA1);
						HashSHA1(ref FCtxSHA1, HMACBuf, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACSHA224:
						InitializeSHA224(ref FCtxSHA256);
						HashSHA224(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACSHA256:
						InitializeSHA256(ref FCtxSHA256);
						HashSHA256(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACSHA384:
						InitializeSHA384(ref FCtxSHA512);
						HashSHA384(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACSHA512:
						InitializeSHA512(ref FCtxSHA512);
						HashSHA512(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
						break;
					case SB_ALGORITHM_MAC_HMACRIPEMD:
						InitializeRMD160(ref FCtxRMD160);
						HashRMD160(ref FCtxRMD160, HMACBuf, (uint)FHMACBlockSize);
						break;
					// Any earlier UMAC context is freed before a new one is built from the key;
					// the second argument is the tag size in bytes that the identifier names (4,
					// 8, 12 or 16).
					case SB_ALGORITHM_MAC_UMAC32:
						if (FCtxUMAC != null)
						{
							UMACObj = FCtxUMAC;
							FreeAndNil(ref UMACObj);
							FCtxUMAC = UMACObj as TElUMAC;
						}
						FCtxUMAC = new TElUMAC(FKeyMaterial.Value, 4);
						break;
					case SB_ALGORITHM_MAC_UMAC64:
						if (FCtxUMAC != null)
						{
							UMACObj = FCtxUMAC;
							FreeAndNil(ref UMACObj);
							FCtxUMAC = UMACObj as TElUMAC;
						}
						FCtxUMAC = new TElUMAC(FKeyMaterial.Value, 8);
						break;
					case SB_ALGORITHM_MAC_UMAC96:
						if (FCtxUMAC != null)
						{
							UMACObj = FCtxUMAC;
							FreeAndNil(ref UMACObj);
							FCtxUMAC = UMACObj as TElUMAC;
						}
						FCtxUMAC = new TElUMAC(FKeyMaterial.Value, 12);
						break;
					case SB_ALGORITHM_MAC_UMAC128:
						if (FCtxUMAC != null)
						{
							UMACObj = FCtxUMAC;
							FreeAndNil(ref UMACObj);
							FCtxUMAC = UMACObj as TElUMAC;
						}
						FCtxUMAC = new TElUMAC(FKeyMaterial.Value, 16);
						break;
					// Runs MD5 and SHA-1 side by side over the same data.
					case SB_ALGORITHM_DGST_STRONG:
						InitializeSHA1(ref FCtxSHA1);
						InitializeMD5(ref FCtxMD5);
						break;
					case SB_ALGORITHM_CS_CRC32:
						// The CRC starts from 0, and each chunk continues from the stored value.
						FCRC32 = 0;
						break;
					default:
						throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
				}
			}
			finally
			{
				HMACBuf = null;
				KeyBuf = null;
			}
		}

		/// <summary>
		/// Feeds Buffer[StartIndex .. StartIndex+Count-1] to the context that FAlgorithm selects.
		/// The MD5, SHA-1 and RIPEMD-160 calls take no start offset, so the slice is first copied
		/// out with CloneBuffer; MD2, SHA-2, UMAC and CRC32 read the slice in place.
		/// </summary>
		private void UpdateDigest(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] Buf;
			try
			{
				switch (FAlgorithm)
				{
					case SB_ALGORITHM_DGST_MD2:
						HashMD2(ref FCtxMD2, Buffer, StartIndex, Count);
						break;
					case SB_ALGORITHM_DGST_MD5:
					case SB_ALGORITHM_MAC_HMACMD5:
						Buf = CloneBuffer(Buffer, StartIndex, Count);
						HashMD5(ref FCtxMD5, Buf, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_SHA1:
					case SB_ALGORITHM_MAC_HMACSHA1:
						Buf = CloneBuffer(Buffer, StartIndex, Count);
						HashSHA1(ref FCtxSHA1, Buf, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_SHA224:
					case SB_ALGORITHM_MAC_HMACSHA224:
						HashSHA224(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_SHA256:
					case SB_ALGORITHM_MAC_HMACSHA256:
						HashSHA256(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_SHA512:
					case SB_ALGORITHM_MAC_HMACSHA512:
						HashSHA512(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_SHA384:
					case SB_ALGORITHM_MAC_HMACSHA384:
						HashSHA384(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
						break;
					case SB_ALGORITHM_DGST_RIPEMD160:
					case SB_ALGORITHM_MAC_HMACRIPEMD:
						Buf = CloneBuffer(Buffer, StartIndex, Count);
						HashRMD160(ref FCtxRMD160, Buf, (uint)Count);
						break;
					case SB_ALGORITHM_MAC_UMAC32:
					case SB_ALGORITHM_MAC_UMAC64:
					case SB_ALGORITHM_MAC_UMAC96:
					case SB_ALGORITHM_MAC_UMAC128:
						// Relies on the UMAC context that InitializeDigest creates for every UMAC
						// id.
						FCtxUMAC.Update(Buffer, (uint)StartIndex, (uint)Count);
						break;
					// Each of the two hashes gets its own copy of the slice.
					case SB_ALGORITHM_DGST_STRONG:
						Buf = CloneBuffer(Buffer, StartIndex, Count);
						HashSHA1(ref FCtxSHA1, Buf, (uint)Count);
						Buf = CloneBuffer(Buffer, StartIndex, Count);
						HashMD5(ref FCtxMD5, Buf, (uint)Count);
						break;
					case SB_ALGORITHM_CS_CRC32:
						// Passing in the previous value makes the checksum over several Update
						// calls equal the checksum over the concatenated data.
						FCRC32 = CRC32(Buffer, StartIndex, Count, FCRC32);
						break;
					default:
						throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
				}
			}
			finally
			{
				Buf = null;
			}
		}

		/// <summary>
		/// Completes the computation into FDigest. For HMAC the inner hash is finished, then the
		/// same context is reset and fed the outer pad followed by the inner digest, giving H((K
		/// xor 0x5C) || H((K xor 0x36) || data)). The context is left finished, so Reset is needed
		/// before reuse.
		/// </summary>
		private void FinalizeDigest()
		{
			byte[] HMACBuf = null;
			TMessageDigest128 Digest128;
			TMessageDigest160 Digest160;
			TMessageDigest224 Digest224;
			TMessageDigest256 Digest256;
			TMessageDigest384 Digest384;
			TMessageDigest512 Digest512;
			int i;
			try
			{
				if (FUseHMAC)
				{
					// The outer pad comes from the current FKeyMaterial.Value, which
					// InitializeDigest has already replaced with its hash if it was longer than
					// the block.
					SetLength(ref HMACBuf, FHMACBlockSize);
					FillChar(HMACBuf, FHMACBlockSize, 0x5C, 0);
					for (i = 0; i <= (FKeyMaterial.Value != null ? FKeyMaterial.Value : new byte[0]).Length - 1; i++)
						HMACBuf[i] = (byte)(HMACBuf[i] ^ FKeyMaterial.Value[i]);
				}
				switch (FAlgorithm)
				{
					case SB_ALGORITHM_DGST_MD2:
						Digest128 = FinalizeMD2(ref FCtxMD2);
						FDigest = DigestToByteArray128(Digest128);
						break;
					case SB_ALGORITHM_DGST_MD5:
						Digest128 = FinalizeMD5(ref FCtxMD5);
						FDigest = DigestToByteArray128(Digest128);
						break;
					case SB_ALGORITHM_DGST_SHA1:
						Digest160 = FinalizeSHA1(ref FCtxSHA1);
						FDigest = DigestToByteArray160(Digest160);
						break;
					case SB_ALGORITHM_DGST_SHA224:
						Digest224 = FinalizeSHA224(ref FCtxSHA256);
						FDigest = DigestToByteArray224(Digest224);
						break;
					case SB_ALGORITHM_DGST_SHA256:
						Digest256 = FinalizeSHA256(ref FCtxSHA256);
						FDigest = DigestToByteArray256(Digest256);
						break;
					case SB_ALGORITHM_DGST_SHA512:
						Digest512 = FinalizeSHA512(ref FCtxSHA512);
						FDigest = DigestToByteArray512(Digest512);
						break;
					case SB_ALGORITHM_DGST_SHA384:
						Digest384 = FinalizeSHA384(ref FCtxSHA512);
						FDigest = DigestToByteArray384(Digest384);
						break;
					case SB_ALGORITHM_DGST_RIPEMD160:
						Digest160 = FinalizeRMD160(ref FCtxRMD160);
						FDigest = DigestToByteArray160(Digest160);
						break;
					// FDigest briefly holds the inner digest until the outer pass replaces it.
					case SB_ALGORITHM_MAC_HMACMD5:
						Digest128 = FinalizeMD5(ref FCtxMD5);
						FDigest = DigestToByteArray128(Digest128);
						InitializeMD5(ref FCtxMD5);
						HashMD5(ref FCtxMD5, HMACBuf, (uint)FHMACBlockSize);
						HashMD5(ref FCtxMD5, FDigest, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest128 = FinalizeMD5(ref FCtxMD5);
						FDigest = DigestToByteArray128(Digest128);
						break;
					case SB_ALGORITHM_MAC_HMACSHA1:
						Digest160 = FinalizeSHA1(ref FCtxSHA1);
						FDigest = DigestToByteArray160(Digest160);
						InitializeSHA1(ref FCtxSHA1);
						HashSHA1(ref FCtxSHA1, HMACBuf, (uint)FHMACBlockSize);
						HashSHA1(ref FCtxSHA1, FDigest, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest160 = FinalizeSHA1(ref FCtxSHA1);
						FDigest = DigestToByteArray160(Digest160);
						break;
					case SB_ALGORITHM_MAC_HMACSHA224:
						Digest224 = FinalizeSHA224(ref FCtxSHA256);
						FDigest = DigestToByteArray224(Digest224);
						InitializeSHA224(ref FCtxSHA256);
						HashSHA224(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
						HashSHA224(ref FCtxSHA256, FDigest, 0, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest224 = FinalizeSHA224(ref FCtxSHA256);
						FDigest = DigestToByteArray224(Digest224);
						break;
					case SB_ALGORITHM_MAC_HMACSHA256:
						Digest256 = FinalizeSHA256(ref FCtxSHA256);
						FDigest = DigestToByteArray256(Digest256);
						InitializeSHA256(ref FCtxSHA256);
						HashSHA256(ref FCtxSHA256, HMACBuf, 0, (uint)FHMACBlockSize);
						HashSHA256(ref FCtxSHA256, FDigest, 0, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest256 = FinalizeSHA256(ref FCtxSHA256);
						FDigest = DigestToByteArray256(Digest256);
						break;
					case SB_ALGORITHM_MAC_HMACSHA512:
						Digest512 = FinalizeSHA512(ref FCtxSHA512);
						FDigest = DigestToByteArray512(Digest512);
						InitializeSHA512(ref FCtxSHA512);
						HashSHA512(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
						HashSHA512(ref FCtxSHA512, FDigest, 0, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest512 = FinalizeSHA512(ref FCtxSHA512);
						FDigest = DigestToByteArray512(Digest512);
						break;
					case SB_ALGORITHM_MAC_HMACSHA384:
						Digest384 = FinalizeSHA384(ref FCtxSHA512);
						FDigest = DigestToByteArray384(Digest384);
						InitializeSHA384(ref FCtxSHA512);
						HashSHA384(ref FCtxSHA512, HMACBuf, 0, (uint)FHMACBlockSize);
						HashSHA384(ref FCtxSHA512, FDigest, 0, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest384 = FinalizeSHA384(ref FCtxSHA512);
						FDigest = DigestToByteArray384(Digest384);
						break;
					case SB_ALGORITHM_MAC_HMACRIPEMD:
						Digest160 = FinalizeRMD160(ref FCtxRMD160);
						FDigest = DigestToByteArray160(Digest160);
						InitializeRMD160(ref FCtxRMD160);
						HashRMD160(ref FCtxRMD160, HMACBuf, (uint)FHMACBlockSize);
						HashRMD160(ref FCtxRMD160, FDigest, (uint)(FDigest != null ? FDigest : new byte[0]).Length);
						Digest160 = FinalizeRMD160(ref FCtxRMD160);
						FDigest = DigestToByteArray160(Digest160);
						break;
					case SB_ALGORITHM_MAC_UMAC32:
					case SB_ALGORITHM_MAC_UMAC64:
					case SB_ALGORITHM_MAC_UMAC96:
					case SB_ALGORITHM_MAC_UMAC128:
						// The key's IV goes to UMAC finalization; the tag comes back in HMACBuf
						// and is copied into FDigest.
						FCtxUMAC.Final(FKeyMaterial.IV, out HMACBuf);
						FDigest = CloneBuffer(HMACBuf);
						break;
					// The output is the 16-byte MD5 digest followed by the 20-byte SHA-1 digest,
					// 36 bytes in all.
					case SB_ALGORITHM_DGST_STRONG:
						Digest128 = FinalizeMD5(ref FCtxMD5);
						FDigest = DigestToByteArray128(Digest128);
						Digest160 = FinalizeSHA1(ref FCtxSHA1);
						byte[] MD5Part = FDigest;
						byte[] SHA1Part = DigestToByteArray160(Digest160);
						FDigest = new byte[MD5Part.Length + SHA1Part.Length];
						Array.Copy(MD5Part, 0, FDigest, 0, MD5Part.Length);
						Array.Copy(SHA1Part, 0, FDigest, MD5Part.Length, SHA1Part.Length);
						break;
					// Four bytes, least significant first: 0x11223344 becomes 44 33 22 11.
					case SB_ALGORITHM_CS_CRC32:
						SetLength(ref FDigest, 4);
						FDigest[0] = (byte)(FCRC32 & 0xFF);
						FDigest[1] = (byte)((FCRC32 >> 8) & 0xFF);
						FDigest[2] = (byte)((FCRC32 >> 16) & 0xFF);
						FDigest[3] = (byte)((FCRC32 >> 24) & 0xFF);
						break;
					default:
						throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", FAlgorithm));
				}
			}
			finally
			{
				HMACBuf = null;
			}
		}

		/// <summary>
		/// Rejects unsupported ids up front, turns on HMAC for MAC ids other than the UMAC ones,
		/// keeps the key by reference and starts the first computation, so the object is ready for
		/// Update right away.
		/// </summary>
		public TElBuiltInHashFunction(int Algorithm, TElCPParameters Parameters = null, TElCustomCryptoKey Key = null)
		{
			if (IsAlgorithmSupported(Algorithm))
			{
				FAlgorithm = Algorithm;
				FUseHMAC = IsMACAlgorithm(FAlgorithm) &&
					!(FAlgorithm == SB_ALGORITHM_MAC_UMAC32) &&
					!(FAlgorithm == SB_ALGORITHM_MAC_UMAC64) &&
					!(FAlgorithm == SB_ALGORITHM_MAC_UMAC96) &&
					!(FAlgorithm == SB_ALGORITHM_MAC_UMAC128);

				FKeyMaterial = Key;
				FCtxUMAC = null;

				InitializeDigest(Parameters);
			}
			else
				throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", Algorithm));
		}

		/// <summary>
		/// Maps the OID to an algorithm id and delegates, so an unrecognized OID is rejected by the
		/// same support check.
		/// </summary>
		public TElBuiltInHashFunction(byte[] OID, TElCPParameters Parameters = null, TElCustomCryptoKey Key = null) : this(GetHashAlgorithmByOID(OID), Parameters, Key)
		{
		}

		/// <summary>
		/// Accepts any property and stores nothing.
		/// </summary>
		public void SetHashFunctionProp(byte[] PropID, byte[] Value)
		{
		}

		/// <summary>
		/// Returns Default for every PropID.
		/// </summary>
		public byte[] GetHashFunctionProp(byte[] PropID, byte[] Default = null)
		{
			return Default;
		}

		/// <summary>
		/// FDestroyed makes a repeated call do nothing. Managed members are released only on an
		/// explicit dispose, and base.Dispose runs in finally even if freeing the UMAC context
		/// throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDestroyed)
				try
				{
					if (Disposing)
					{
						if (FCtxUMAC != null)
						{
							object UMACObj = FCtxUMAC;
							FreeAndNil(ref UMACObj);
							FCtxUMAC = UMACObj as TElUMAC;
						}
						FDigest = null;
						GC.SuppressFinalize(this);
					}
					em = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
		}

		/// <summary>
		/// Restarts with the same algorithm and key; the HMAC inner pad is rebuilt from the current
		/// KeyMaterial.
		/// </summary>
		public void Reset()
		{
			InitializeDigest(null);
		}

		public void Update(byte[] Buffer, int StartIndex, int Count)
		{
			UpdateDigest(Buffer, StartIndex, Count);
		}

		/// <summary>
		/// A Count of 0 means everything from the current position to the end; any other Count is
		/// capped at the remaining length. Data is read in 32 KB chunks, so 100000 remaining bytes
		/// go in as 32768, 32768, 32768 and 1696.
		/// </summary>
		public void Update(System.IO.Stream Stream, long Count = 0)
		{
			byte[] Buffer = new byte[32768];
			int BytesRead;
			if (Count == 0)
				Count = Stream.Length - Stream.Position;
			else
				Count = (Count < (Stream.Length - Stream.Position) ?
					Count : (Stream.Length - Stream.Position));
			while (Count > 0)
			{
				// Only BytesRead bytes are hashed, because Read may return fewer bytes than
				// requested.
				BytesRead = Stream.Read(Buffer, 0, (int)Math.Min(Count, (Buffer != null ? Buffer.Length : 0)));
				UpdateDigest(Buffer, 0, BytesRead);
				Count = Count - BytesRead;
			}
		}

		/// <summary>
		/// Each call finalizes the running state; call Reset before hashing new data.
		/// </summary>
		public byte[] Finish()
		{
			FinalizeDigest();
			return FDigest;
		}

		/// <summary>
		/// The constructor runs a full InitializeDigest with the same key. Every context is then
		/// reset and overwritten field by field with this instance's running state, so both objects
		/// continue from the same point. FDigest is not carried over.
		/// </summary>
		public TElBuiltInHashFunction Clone()
		{
			TElBuiltInHashFunction Result = new TElBuiltInHashFunction(FAlgorithm, null, FKeyMaterial);

			Result.FAlgorithm = FAlgorithm;
			Result.FUseHMAC = FUseHMAC;
			Result.FHMACBlockSize = FHMACBlockSize;
			Result.FCRC32 = FCRC32;
			// Initializing first gives the result's contexts their buffers before the Move calls
			// copy into them.
			InitializeMD2(ref Result.FCtxMD2);
			InitializeMD5(ref Result.FCtxMD5);
			InitializeSHA1(ref Result.FCtxSHA1);
			InitializeSHA224(ref Result.FCtxSHA256);
			InitializeSHA256(ref Result.FCtxSHA256);
			InitializeSHA512(ref Result.FCtxSHA512);
			InitializeSHA384(ref Result.FCtxSHA512);
			InitializeRMD160(ref Result.FCtxRMD160);
			Result.FCtxMD2.Size = FCtxMD2.Size;
			Move(FCtxMD2.Buffer, 0, Result.FCtxMD2.Buffer, 0, 16);
			Result.FCtxMD2.BufSize = FCtxMD2.BufSize;
			Move(FCtxMD2.Checksum, 0, Result.FCtxMD2.Checksum, 0, 16);
			Move(FCtxMD2.State, 0, Result.FCtxMD2.State, 0, 16);
			Result.FCtxMD5.Size = FCtxMD5.Size;
			Move(FCtxMD5.Buffer, 0, Result.FCtxMD5.Buffer, 0, 64);
			Result.FCtxMD5.BufSize = FCtxMD5.BufSize;
			Result.FCtxMD5.A = FCtxMD5.A;
			Result.FCtxMD5.B = FCtxMD5.B;
			Result.FCtxMD5.C = FCtxMD5.C;
			Result.FCtxMD5.D = FCtxMD5.D;
			Result.FCtxSHA1.Size = FCtxSHA1.Size;
			Move(FCtxSHA1.Buffer, 0, Result.FCtxSHA1.Buffer, 0, 64);
			Result.FCtxSHA1.BufSize = FCtxSHA1.BufSize;
			Result.FCtxSHA1.A = FCtxSHA1.A;
			Result.FCtxSHA1.B = FCtxSHA1.B;
			Result.FCtxSHA1.C = FCtxSHA1.C;
			Result.FCtxSHA1.D = FCtxSHA1.D;
			Result.FCtxSHA1.E = FCtxSHA1.E;
			Move(FCtxRMD160.Buffer, 0, Result.FCtxRMD160.Buffer, 0, 64);
			Result.FCtxRMD160.BufSize = FCtxRMD160.BufSize;
			Result.FCtxRMD160.MessageSizeLo = FCtxRMD160.MessageSizeLo;
			Result.FCtxRMD160.MessageSizeHi = FCtxRMD160.MessageSizeHi;
			Result.FCtxRMD160.h1 = FCtxRMD160.h1;
			Result.FCtxRMD160.h2 = FCtxRMD160.h2;
			Result.FCtxRMD160.h3 = FCtxRMD160.h3;
			Result.FCtxRMD160.h4 = FCtxRMD160.h4;
			Result.FCtxRMD160.h5 = FCtxRMD160.h5;
			Move(FCtxSHA256.Buffer, 0, Result.FCtxSHA256.Buffer, 0, 64);
			Result.FCtxSHA256.Size = FCtxSHA256.Size;
			Result.FCtxSHA256.BufSize = FCtxSHA256.BufSize;
			Result.FCtxSHA256.A = FCtxSHA256.A;
			Result.FCtxSHA256.B = FCtxSHA256.B;
			Result.FCtxSHA256.C = FCtxSHA256.C;
			Result.FCtxSHA256.D = FCtxSHA256.D;
			Result.FCtxSHA256.E = FCtxSHA256.E;
			Result.FCtxSHA256.F = FCtxSHA256.F;
			Result.FCtxSHA256.G = FCtxSHA256.G;
			Result.FCtxSHA256.H = FCtxSHA256.H;
			Move(FCtxSHA512.Buffer, 0, Result.FCtxSHA512.Buffer, 0, 128);
			Result.FCtxSHA512.Size = FCtxSHA512.Size;
			Result.FCtxSHA512.BufSize = FCtxSHA512.BufSize;
			Result.FCtxSHA512.A = FCtxSHA512.A;
			Result.FCtxSHA512.B = FCtxSHA512.B;
			Result.FCtxSHA512.C = FCtxSHA512.C;
			Result.FCtxSHA512.D = FCtxSHA512.D;
			Result.FCtxSHA512.E = FCtxSHA512.E;
			Result.FCtxSHA512.F = FCtxSHA512.F;
			Result.FCtxSHA512.G = FCtxSHA512.G;
			Result.FCtxSHA512.H = FCtxSHA512.H;
			// The UMAC context that the constructor built is freed and replaced with a copy of
			// this one.
			if (FCtxUMAC != null)
			{
				if (Result.FCtxUMAC != null)
				{
					object UMACObj = Result.FCtxUMAC;
					FreeAndNil(ref UMACObj);
					Result.FCtxUMAC = UMACObj as TElUMAC;
				}
				Result.FCtxUMAC = FCtxUMAC.Clone();
			}

			return Result;
		}

		/// <summary>
		/// True when the size lookup reports a positive bit count.
		/// </summary>
		public static bool IsAlgorithmSupported(int Algorithm)
		{
			return (GetDigestSizeBits(Algorithm) > 0);
		}

		public static bool IsAlgorithmSupported(byte[] OID)
		{
			int Algorithm = GetHashAlgorithmByOID(OID);
			return IsAlgorithmSupported(Algorithm);
		}

		/// <summary>
		/// A negative size from the global lookup becomes an unsupported-algorithm error.
		/// </summary>
		public static int GetDigestSizeBits(int Algorithm)
		{
			int Res = SBUtils.__Global.GetDigestSizeBits(Algorithm);
			if (Res < 0)
				throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", Algorithm));
			return Res;
		}

		public static int GetDigestSizeBits(byte[] OID)
		{
			int Algorithm = GetHashAlgorithmByOID(OID);
			// An unknown OID is reported in its string form.
			if (Algorithm != SB_ALGORITHM_UNKNOWN)
				return GetDigestSizeBits(Algorithm);
			throw new EElHashFunctionUnsupportedError(string.Format("Unsupported algorithm ({0})", OIDToStr(OID)));
		}

		public int Algorithm
		{
			get
			{
				return FAlgorithm;
			}
		}

		/// <summary>
		/// A new key does not rebuild the inner pad until Reset, while Finish uses the current key
		/// for the outer pad, so assign the key before Reset and before any Update.
		/// </summary>
		public TElCustomCryptoKey KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}
			set
			{
				FKeyMaterial = value;
			}
		}
	}
}
