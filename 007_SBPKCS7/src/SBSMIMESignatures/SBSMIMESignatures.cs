/*
 * Adds S/MIME behaviour on top of the generic PKCS#7 message signer and verifier. The signer
 * hashes the input itself, then gives a fresh inner TElMessageSigner four authenticated
 * attributes: content type, signing time, message digest, and an S/MIME capabilities list built as
 * an ASN.1 tree. That inner signer then produces the signature. The verifier runs the base
 * verification, reads the messageDigest and signingTime attributes that the base exposes through
 * Attributes, and rehashes the recovered content to compare it with the stored DER OCTET STRING.
 * ProcessTime turns a tagged UTCTime or GeneralizedTime value into the DateTime kept in
 * FSigningTime.
 */
using System;
using System.Runtime.InteropServices;

namespace SBSMIMESignatures
{
	using SBConstants;
	using SBUtils;
	using SBASN1;
	using SBASN1Tree;
	using SBMessages;
	using SBPKCS7Utils;
	using SBHashFunction;

	/// <summary>
	/// Holds the error codes reported by the verifier and local aliases for the OIDs used in the
	/// attributes; Unit inherits it, so the same members are reachable through either class name.
	/// </summary>
	public class __Global
	{
		/// <summary>
		/// Returned by Verify and VerifyDetached when a digest was computed but the stored
		/// messageDigest attribute has the wrong shape or different bytes.
		/// </summary>
		public const int SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST = 8272;
		/// <summary>
		/// Returned only by Verify, when there are no attributes or the messageDigest value is
		/// empty; VerifyDetached returns the base result in that case instead.
		/// </summary>
		public const int SB_MESSAGE_WARNING_OMITTED_MESSAGE_DIGEST = 8273;
		
		#region Static Constants

		internal static TBufferTypeConst OID_DES_EDE3_CBC = SBConstants.__Global.SB_OID_DES_EDE3_CBC;
		internal static TBufferTypeConst OID_RC2_CBC = SBConstants.__Global.SB_OID_RC2_CBC;
		internal static TBufferTypeConst OID_CONTENT_TYPE = SBConstants.__Global.SB_OID_CONTENT_TYPE;
		internal static TBufferTypeConst OID_SIGNING_TIME = SBConstants.__Global.SB_OID_SIGNING_TIME;
		internal static TBufferTypeConst OID_MESSAGE_DIGEST = SBConstants.__Global.SB_OID_MESSAGE_DIGEST;
		internal static TBufferTypeConst OID_SMIME_CAPABILITIES = SBConstants.__Global.SB_OID_SMIME_CAPABILITIES;
		internal static TBufferTypeConst OID_DES_CBC = SBConstants.__Global.SB_OID_DES_CBC;
		#endregion
	}

	public class Unit : __Global
	{
	}

	public class TElSMIMEMessageSigner : SBMessages.TElMessageSigner
	{
		/// <summary>
		/// Settings are copied onto a new inner signer, and only that signer's
		/// AuthenticatedAttributes are filled, so any attributes set on this object are not used
		/// for the signature.
		/// </summary>
		public override int Sign(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, [Optional, DefaultParameterValue(false)] bool Detached)
		{
			TElSMIMEMessageSigner __self = this;
			TElMessageSigner AnMessageSigner = null;
			byte[] Digest = null, MessageDigest = null, Signing_Time = null;
			TElASN1ConstrainedTag ptrRoot = null, ptrAttr = null;
			TElASN1SimpleTag ptrValue = null;
			int i = 0;
			byte[] PEnc = null;
			int result = 0;

			try
			{
				AnMessageSigner = new SBMessages.TElMessageSigner(null);
				AnMessageSigner.HashAlgorithm = __self.HashAlgorithm;
				AnMessageSigner.CertStorage = __self.CertStorage;
				AnMessageSigner.SigningTime = __self.SigningTime;
				AnMessageSigner.SigningOptions = __self.SigningOptions;
				TElHashFunction MDC = new TElHashFunction(__self.HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
				MDC.Update(InBuffer, 0, ((InBuffer != null) ? ((System.Array)InBuffer).Length  : 0));
				Digest = MDC.Finish();
				// An empty digest means the hash function could not handle HashAlgorithm;
				// returning here still runs the finally block that frees the inner signer.
				if (((Digest != null) ? ((System.Array)Digest).Length  : 0) > 0)
				{
					// Wraps the digest as a DER OCTET STRING with a one-byte length, e.g. a
					// 20-byte SHA-1 digest gives 22 bytes: 0x04, 0x14, then the digest.
					SBUtils.__Global.SetLength(ref MessageDigest, ((Digest != null) ? ((System.Array)Digest).Length  : 0) + 2);
					MessageDigest[0] = 0x04;
					MessageDigest[1] = (byte)((Digest != null) ? ((System.Array)Digest).Length  : 0);
					SBUtils.__Global.Move((System.Array)Digest, 0, (System.Array)MessageDigest, 2, (Digest != null) ? ((System.Array)Digest).Length  : 0);
				}
				else
				{
					result = SBMessages.__Global.SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM;
					return result;
				}

				// Four slots, filled in order: content type, signing time, message digest,
				// capabilities; each slot takes its OID and then one encoded value.
				AnMessageSigner.AuthenticatedAttributes.Count = 4;
				TElPKCS7Attributes AuthAttributes = AnMessageSigner.AuthenticatedAttributes;
				AuthAttributes[0] = (byte[])(__Global.OID_CONTENT_TYPE);
				// The content-type value is an OBJECT IDENTIFIER (tag 0x06), a one-byte length,
				// then the PKCS#7 data OID bytes.
				PEnc = (byte[])((TBufferTypeConst)'\x06' + (TBufferTypeConst)((char)((short)SBConstants.__Global.SB_OID_PKCS7_DATA.Length())) + SBConstants.__Global.SB_OID_PKCS7_DATA);
				AuthAttributes.get_Values(0).Add(PEnc);
				AuthAttributes[1] = (byte[])(__Global.OID_SIGNING_TIME);
				// UTCTime carries only a two-digit year, so dates outside 1950 to 2049 are written
				// as GeneralizedTime (tag 24) and the rest as UTCTime (tag 23).
				if ((__self.SigningTime >= new DateTime(2050, 1, 1)) || (__self.SigningTime < new DateTime(1950, 1, 1)))
				{
					Signing_Time = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToGeneralizedTime(__self.SigningTime));
					Signing_Time = SBASN1Tree.__Global.FormatAttributeValue(24, Signing_Time);
				}
				else
				{
					Signing_Time = SBUtils.__Global.BytesOfString(SBUtils.__Global.DateTimeToUTCTime(__self.SigningTime, false));
					Signing_Time = SBASN1Tree.__Global.FormatAttributeValue(23, Signing_Time);
				}

				AuthAttributes.get_Values(1).Add(Signing_Time);
				AuthAttributes[2] = (byte[])(__Global.OID_MESSAGE_DIGEST);
				AuthAttributes.get_Values(2).Add(MessageDigest);
				AuthAttributes[3] = (byte[])(__Global.OID_SMIME_CAPABILITIES);
				// The capabilities value is a SEQUENCE of SEQUENCEs, each holding an algorithm OID
				// (tag 0x06) and, for the two RC2 entries, an INTEGER parameter (tag 0x02).
				ptrRoot = new TElASN1ConstrainedTag();
				ptrRoot.TagId = 0x30;
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(__Global.OID_DES_EDE3_CBC);
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(__Global.OID_RC2_CBC);
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x02;
				// The leading zero byte keeps the DER INTEGER positive, since 0x80 alone has its
				// high bit set; the value encoded is 128.
				ptrValue.Content = (byte[])((TBufferTypeConst)'\x00' + (TBufferTypeConst)'\x80');
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(SBConstants.__Global.SB_OID_AES128_CBC);
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(SBConstants.__Global.SB_OID_AES192_CBC);
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(SBConstants.__Global.SB_OID_AES256_CBC);
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(__Global.OID_RC2_CBC);
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x02;
				ptrValue.Content = (byte[])((TBufferTypeConst)'\x40');
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(__Global.OID_DES_CBC);
				ptrAttr = (ptrRoot.GetField(ptrRoot.AddField(true)) as TElASN1ConstrainedTag);
				ptrAttr.TagId = 0x30;
				ptrValue = (ptrAttr.GetField(ptrAttr.AddField(false)) as TElASN1SimpleTag);
				ptrValue.TagId = 0x06;
				ptrValue.Content = (byte[])(SBConstants.__Global.SB_OID_SHA1_RSA);
				i = 0;
				PEnc = null;
				// The first call, with a null buffer and zero size, reports the needed length in
				// i; after the buffer is sized, the second call writes the encoding.
				ptrRoot.SaveToBuffer(ref PEnc, ref i);
				SBUtils.__Global.SetLength(ref PEnc, i);
				ptrRoot.SaveToBuffer(ref PEnc, ref i);
				SBUtils.__Global.SetLength(ref PEnc, i);
				AuthAttributes.get_Values(3).Add(PEnc);
				// The inner signer builds the PKCS#7 structure from the attributes set above; its
				// status code is returned unchanged.
				result = AnMessageSigner.Sign(InBuffer, ref OutBuffer, ref OutSize, Detached);
				return result;
			}
			finally
			{
				// FreeAndNil takes a ref object, so the signer goes through an object-typed local
				// and is read back, which leaves AnMessageSigner null.
				object SignerObj = AnMessageSigner;
				SBUtils.__Global.FreeAndNil(ref SignerObj);
				AnMessageSigner = SignerObj as TElMessageSigner;
				PEnc = null;
				Digest = null;
				MessageDigest = null;
				Signing_Time = null;
			}
		}

		public TElSMIMEMessageSigner(SBUtils.Component AOwner)
			: base(AOwner)
		{
		}

		public TElSMIMEMessageSigner()
		{
		}
	}

	public class TElSMIMEMessageVerifier : SBMessages.TElMessageVerifier
	{
		/// <summary>
		/// Expects an attribute value that still has its tag byte and one-byte length, e.g. 0x17,
		/// 0x0D and 13 characters of YYMMDDHHMMSSZ; both bytes are stripped before parsing. Empty
		/// input or any tag other than 23 or 24 yields DateTime(0).
		/// </summary>
		private DateTime ProcessTime(byte[] Time)
		{
			TElSMIMEMessageVerifier __self = this;
			byte Tag = 0;
			byte[] Buffer = null;
			DateTime result = new DateTime();

			try
			{
				if (((Time != null) ? ((System.Array)Time).Length  : 0) == 0)
					return new DateTime(0);
				Tag = Time[0];
				SBUtils.__Global.SetLength(ref Buffer, ((Time != null) ? ((System.Array)Time).Length  : 0) - 2);
				SBUtils.__Global.Move((System.Array)Time, 2, (System.Array)Buffer, 0, (Buffer != null) ? ((System.Array)Buffer).Length  : 0);
				if (Tag == 23)
					result = SBUtils.__Global.UTCTimeToDateTime(SBUtils.__Global.StringOfBytes(Buffer), false);
				else
					if (Tag == 24)
						result = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(Buffer));
					else
						result = new DateTime(0);
				return result;
			}
			finally
			{
				Buffer = null;
			}
		}
		/// <summary>
		/// Calls the base verifier twice: first with no buffer to learn the content size, then into
		/// a buffer of that size. The content goes into OutBuffer, then its hash is checked against
		/// the signed messageDigest attribute.
		/// </summary>
		public override int Verify(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			TElSMIMEMessageVerifier __self = this;
			int RetVal = 0;
			int Size = 0;
			byte[] InternalBuffer = null;
			byte[] TmpBuffer = null;
			TElASN1ConstrainedTag Root = null;
			int Counter = 0;
			int i = 0;
			int j = 0;
			int k = 0;
			byte[]  MessageDigest = null;
			TElHashFunction MDC = null;
			byte[] Digest = null;
			int result = 0;

			try
			{
				Size = 0;
				InternalBuffer = null;
				base.Verify(InBuffer, ref InternalBuffer, ref Size);
				// The caller's buffer is too small, so the required size is reported in OutSize
				// for a retry and nothing is copied.
				if (Size > OutSize)
				{
					OutSize = Size;
					RetVal = SBMessages.__Global.SB_MESSAGE_ERROR_OUTPUT_BUFFER_TOO_SHORT;
					result = RetVal;
					return result;
				}
				else
				{
					SBUtils.__Global.SetLength(ref InternalBuffer, Size);
					RetVal = base.Verify(InBuffer, ref InternalBuffer, ref Size);
					if (RetVal == 0)
					{
						Root = new TElASN1ConstrainedTag();
						// When the content parses as ASN.1 and its first element is constructed,
						// the bodies of that element's children are joined without their headers;
						// otherwise the raw content is copied as is.
						if (Root.LoadFromBuffer(InternalBuffer))
							if ((Root.Count > 0) && (Root.GetField(0).IsConstrained))
							{
								SBUtils.__Global.SetLength(ref TmpBuffer, Size);
								j = 0;
								i = OutSize;
								k = 0;
								for (Counter = 0; Counter <= 0 + (((TElASN1ConstrainedTag)(Root.GetField(0) as TElASN1ConstrainedTag)).Count - 1); Counter++)
								{
									// i goes in as the space left in the caller's buffer and comes
									// back as the bytes written for this child; k and j both
									// advance by it, so OutSize ends as the joined length.
									i = OutSize - k;
									(Root.GetField(0) as TElASN1ConstrainedTag).GetField(Counter).WriteHeader = false;
									(Root.GetField(0) as TElASN1ConstrainedTag).GetField(Counter).SaveToBuffer(ref TmpBuffer, ref i);
									k += i;
									System.Array.Copy((Array)((Array)TmpBuffer), 0, (Array)(OutBuffer), j, i);
									j += i;
								}
								OutSize = k;
							}
							else
							{
								System.Array.Copy((Array)((Array)InternalBuffer), 0, (Array)(OutBuffer), 0, Size);
								OutSize = Size;
							}
						else
						{
							System.Array.Copy((Array)((Array)InternalBuffer), 0, (Array)(OutBuffer), 0, Size);
							OutSize = Size;
						}

						// If several attributes match, the last one wins; signing time is updated
						// only when the attribute has at least one value.
						for (Counter = 0; Counter <= __self.Attributes.Count - 1; Counter++)
						{
							if (SBUtils.__Global.CompareContent(__self.Attributes[Counter], __Global.OID_MESSAGE_DIGEST))
								MessageDigest = __self.Attributes.get_Values(Counter)[0] as byte[];
							else
								if (SBUtils.__Global.CompareContent(__self.Attributes[Counter], __Global.OID_SIGNING_TIME))
									if (__self.Attributes.get_Values(Counter).Count > 0)
										this.FSigningTime = __self.ProcessTime(__self.Attributes.get_Values(Counter)[0] as byte[]);
						}
						// A missing digest gives a warning rather than an error, so the caller can
						// still accept a signature that verified without the digest check.
						if ((__self.Attributes.Count == 0) || (((MessageDigest != null) ? ((System.Array)MessageDigest).Length  : 0) == 0))
							RetVal = __Global.SB_MESSAGE_WARNING_OMITTED_MESSAGE_DIGEST;
						else
						{
							MDC = new SBHashFunction.TElHashFunction(__self.HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
							// The hash covers exactly the bytes handed back to the caller, i.e.
							// the first OutSize bytes of OutBuffer after header stripping.
							MDC.Update(OutBuffer, 0, OutSize);
							Digest = MDC.Finish();
							if (((Digest != null) ? ((System.Array)Digest).Length  : 0) > 0)
							{
								// Starts as a mismatch and is cleared only if the tag, the length
								// byte and every digest byte match, so any shape difference stays
								// an error.
								RetVal = __Global.SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST;
								if ((((MessageDigest != null) ? ((System.Array)MessageDigest).Length  : 0) == ((Digest != null) ? ((System.Array)Digest).Length  : 0) + 2) && (MessageDigest[0] == 0x04) && (MessageDigest[1] == ((Digest != null) ? ((System.Array)Digest).Length  : 0)))
								{
									if (SBUtils.__Global.CompareMem(MessageDigest, 2, Digest, 0, (Digest != null) ? ((System.Array)Digest).Length  : 0))
										RetVal = 0;
								}
							}
							else
								RetVal = SBMessages.__Global.SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM;
						}
					}
					result = RetVal;
					return result;
				}
			}
			finally
			{
				TmpBuffer = null;
				InternalBuffer = null;
				Root = null;
				MDC = null;
				MessageDigest = null;
				Digest = null;
			}
		}
		/// <summary>
		/// The caller supplies the signed data separately; the base verifies the signature first,
		/// and this method then checks that the hash of Buffer matches the messageDigest attribute.
		/// </summary>
		public override int VerifyDetached(byte[] Buffer, byte[] Signature)
		{
			TElSMIMEMessageVerifier __self = this;
			int SigSize = 0;
			int RetVal = 0;
			int i = 0;
			byte[] MessageDigest = null, Digest = null, CalcDigest = null;
			int result = 0;

			try
			{
				SigSize = ((Signature != null) ? ((System.Array)Signature).Length  : 0);
				SBUtils.__Global.SetLength(ref CalcDigest, SigSize);
				RetVal = base.VerifyDetached(Buffer, Signature);
				// A failed base verification is returned as is, before any attribute is read.
				if (RetVal != 0)
				{
					result = RetVal;
					return result;
				}

				for (i = 0; i <= __self.Attributes.Count - 1; i++)
				{
					if (SBUtils.__Global.CompareContent(__self.Attributes[i], __Global.OID_MESSAGE_DIGEST))
						MessageDigest = __self.Attributes.get_Values(i)[0] as byte[];
					else
						if (SBUtils.__Global.CompareContent(__self.Attributes[i], __Global.OID_SIGNING_TIME))
							if (__self.Attributes.get_Values(i).Count > 0)
								this.FSigningTime = __self.ProcessTime(__self.Attributes.get_Values(i)[0] as byte[]);
				}
				// With no attributes the base result, already 0 here, is returned without any
				// digest comparison.
				if (__self.Attributes.Count > 0)
				{
					TElHashFunction MDC = new SBHashFunction.TElHashFunction(__self.HashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
					MDC.Update(Buffer, 0, ((Buffer != null) ? ((System.Array)Buffer).Length  : 0));
					Digest = MDC.Finish();
					if (((Digest != null) ? ((System.Array)Digest).Length  : 0) > 0)
					{
						RetVal = __Global.SB_MESSAGE_ERROR_INVALID_MESSAGE_DIGEST;
						if ((((MessageDigest != null) ? ((System.Array)MessageDigest).Length  : 0) == ((Digest != null) ? ((System.Array)Digest).Length  : 0) + 2) && (MessageDigest[0] == 0x04) && (MessageDigest[1] == ((Digest != null) ? ((System.Array)Digest).Length  : 0)))
						{
							if (SBUtils.__Global.CompareMem(MessageDigest, 2, Digest, 0, (Digest != null) ? ((System.Array)Digest).Length  : 0))
								RetVal = 0;
						}
					}
					else
						RetVal = SBMessages.__Global.SB_MESSAGE_ERROR_UNKNOWN_OR_UNSUPPORTED_ALGORITHM;
				}
				result = RetVal;
				return result;
			}
			finally
			{
				MessageDigest = null;
				Digest = null;
				CalcDigest = null;
			}
		}
		public TElSMIMEMessageVerifier(SBUtils.Component AOwner)
			: base(AOwner)
		{
		}

		public TElSMIMEMessageVerifier() : base(null)
		{
		}
	}
}
