/*
 * Reads and writes PKCS#7 structures held as ASN.1 tag trees: algorithm identifiers, content info,
 * signer info, attribute lists and issuer-and-serial-number names. The Process functions check the
 * tree's shape field by field, copy the values into signer, issuer and attribute objects, and
 * report failure through the numeric error codes or a false result. The Save functions do the
 * reverse, appending fields to a constrained tag in the same order the readers expect them.
 * ProcessSignerInfo is the central reader: it resets the signer, then calls
 * ProcessIssuerAndSerialNumber, ProcessAlgorithmIdentifier and ProcessAttributes for each field,
 * and concatenates the encoding of each accepted field into the signer's archival value. Buffers
 * are filled in two passes: a save call with a zero size reports the needed length, the buffer is
 * resized to it, and a second call writes the bytes.
 */
using System;

using SBUtils;
using SBConstants;
using SBTypes;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBCustomCertStorage;
using SBStrUtils;
using SBPKCS7Utils;
namespace SBPKCS7
{
	/// <summary>
	/// Static helpers shared by the PKCS#7 types in this namespace; the class holds no state of its
	/// own.
	/// </summary>
	public class __Global
	{
        
        /// <summary>
        /// Content-type and algorithm identifiers held as raw OID content bytes, the same form that
        /// ProcessContentInfo and ProcessAlgorithmIdentifier return from an OID tag's Content, so
        /// they can be compared directly.
        /// </summary>
        public static SBUtils.TBufferTypeConst SB_OID_PKCS7_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x01";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_SIGNED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x02";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_ENVELOPED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x03";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_SIGNED_AND_ENVELOPED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x04";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_DIGESTED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x05";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_ENCRYPTED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x07\x06";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_AUTHENTICATED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x09\x10\x01\x02";
		public static SBUtils.TBufferTypeConst SB_OID_PKCS7_COMPRESSED_DATA = "\x2A\x86\x48\x86\xF7\x0D\x01\x09\x10\x01\x09";
        public static SBUtils.TBufferTypeConst SB_OID_PKCS7_COMPRESSION_ZLIB = "\x2B\x06\x01\x04\x01\x8B\x3A\x14\x01\x01";

        /// <summary>
        /// Error codes are numbered consecutively from one common base; the Process functions here
        /// return several of them, and RaisePKCS7Error turns any nonzero code into an exception.
        /// </summary>
        public const int SB_PKCS7_ERROR_INVALID_ASN_DATA = 7680 + 1;
		public const int SB_PKCS7_ERROR_NO_DATA = 7680 + 2;
		public const int SB_PKCS7_ERROR_INVALID_CONTENT_INFO = 7680 + 3;
		public const int SB_PKCS7_ERROR_UNKNOWN_DATA_TYPE = 7680 + 4;
		public const int SB_PKCS7_ERROR_INVALID_DATA = 7680 + 5;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA = 7680 + 6;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA_VERSION = 7680 + 7;
		public const int SB_PKCS7_ERROR_INVALID_ENVELOPED_DATA_CONTENT = 7680 + 8;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFOS = 7680 + 9;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO = 7680 + 10;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO_VERSION = 7680 + 11;
		public const int SB_PKCS7_ERROR_INVALID_RECIPIENT_INFO_KEY = 7680 + 12;
		public const int SB_PKCS7_ERROR_INVALID_ISSUER = 7680 + 13;
		public const int SB_PKCS7_ERROR_INVALID_ALGORITHM = 7680 + 14;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_DATA = 7680 + 15;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_DATA_VERSION = 7680 + 16;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFOS = 7680 + 17;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFO_VERSION = 7680 + 18;
		public const int SB_PKCS7_ERROR_INVALID_SIGNER_INFO = 7680 + 19;
		public const int SB_PKCS7_ERROR_INTERNAL_ERROR = 7680 + 20;
		public const int SB_PKCS7_ERROR_INVALID_ATTRIBUTES = 7680 + 21;
		public const int SB_PKCS7_ERROR_INVALID_DIGESTED_DATA = 7680 + 22;
		public const int SB_PKCS7_ERROR_INVALID_DIGESTED_DATA_VERSION = 7680 + 23;
		public const int SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA = 7680 + 24;
		public const int SB_PKCS7_ERROR_INVALID_ENCRYPTED_DATA_VERSION = 7680 + 25;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_AND_ENVELOPED_DATA = 7680 + 26;
		public const int SB_PKCS7_ERROR_INVALID_SIGNED_AND_ENVELOPED_DATA_VERSION = 7680 + 27;
		public const int SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA = 7680 + 28;
		public const int SB_PKCS7_ERROR_INVALID_AUTHENTICATED_DATA_VERSION = 7680 + 29;
		public const int SB_PKCS7_ERROR_INVALID_COMPRESSED_DATA = 7680 + 30;
		public const int SB_PKCS7_ERROR_INVALID_COMPRESSED_DATA_CONTENT = 7680 + 31;

		/// <summary>
		/// Splits an algorithm identifier into its OID content and an optional parameters element,
		/// returning 0 on success or SB_PKCS7_ERROR_INVALID_ALGORITHM on any shape mismatch.
		/// </summary>
		public static int ProcessAlgorithmIdentifier(TElASN1CustomTag Tag, ref byte [] Algorithm, ref byte [] Params, bool ImplicitTagging = false)
		{
			int Result = 0;
			int Sz = 0;

			// With ImplicitTagging the outer tag may carry any id, matching a
			// SaveAlgorithmIdentifier call with a nonzero ImplicitTag, but it must still be
			// constructed.
			if ((Tag.IsConstrained == false) | (!ImplicitTagging & Tag.TagId != 48)) {
				return SB_PKCS7_ERROR_INVALID_ALGORITHM;
			}
			
			// Only the OID, or the OID plus one parameters element, is accepted; zero fields or
			// three or more fields are rejected.
			if (((TElASN1ConstrainedTag)Tag).Count > 2 || ((TElASN1ConstrainedTag)Tag).Count < 1) {
				return SB_PKCS7_ERROR_INVALID_ALGORITHM;
			}
			
			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained | ((TElASN1ConstrainedTag)Tag).GetField(0).TagId != 6) {
				return SB_PKCS7_ERROR_INVALID_ALGORITHM;
			}

			Algorithm = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content;

			// Params receives the complete encoding of the parameters element, header included, so
			// SaveAlgorithmIdentifier can write it back verbatim with WriteHeader off.
			if (((TElASN1ConstrainedTag)Tag).Count == 2) {
				if (((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained) {
					Sz = 0;
					// Two-pass save: with Sz at zero the first call only reports the needed
					// length, the buffer is resized to it, and the second call fills it.
					SBUtils.__Global.SetLength(ref Params, Sz);
					((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).SaveToBuffer(ref Params, ref Sz);
					SBUtils.__Global.SetLength(ref Params, Sz);
					((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).SaveToBuffer(ref Params, ref Sz);
					SBUtils.__Global.SetLength(ref Params, Sz);
				} else {
					Sz = 0;
					SBUtils.__Global.SetLength(ref Params, Sz);
					((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(1)).SaveToBuffer(ref Params, ref Sz);
					SBUtils.__Global.SetLength(ref Params, Sz);
					((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(1)).SaveToBuffer(ref Params, ref Sz);
					SBUtils.__Global.SetLength(ref Params, Sz);
				}
			} else {
				// With no parameters element, Params is emptied, so a value left from an earlier
				// call does not survive.
				SBUtils.__Global.SetLength(ref Params, 0);
			}
			Result = 0;
			return Result;
		}

		/// <summary>
		/// Reads a ContentInfo into a caller-supplied buffer whose capacity is passed in Size; on
		/// return Size holds the content length, or the needed length when the buffer was too small
		/// and the result is false.
		/// </summary>
		public static bool ProcessContentInfo(TElASN1ConstrainedTag Tag, ref byte [] Buffer, ref int Size, ref byte [] ContentType)
		{
			
			bool Result = false;

			
			if (Tag.TagId != 48) {
				return Result;
			}
			
			// A ContentInfo holds a content-type OID and at most one [0] content field.
			if (((TElASN1ConstrainedTag)Tag).Count < 1 | ((TElASN1ConstrainedTag)Tag).Count > 2) {
				return Result;
			}
			
			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained | ((TElASN1ConstrainedTag)Tag).GetField(0).TagId != 6) {
				return Result;
			}

			// ContentType is set before the remaining checks, so a false result can still leave it
			// filled.
			ContentType = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content;

			if (((TElASN1ConstrainedTag)Tag).Count == 2) {
				
				// The content must be wrapped in an explicit [0] constructed tag (160) that holds
				// at least one element.
				if (((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained == false | ((TElASN1ConstrainedTag)Tag).GetField(1).TagId != 160) {
					return Result;
				}

				if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).Count < 1) {
					return Result;
				}

				if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0).IsConstrained) {
					// A constructed element with tag number 4 (a segmented OCTET STRING) has only
					// its content written; any other constructed element is written whole, header
					// included.
					if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0).TagNum == 4) {
						Result = ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveContentToBuffer(ref Buffer, ref Size);
					} else {
						Result = ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveToBuffer(ref Buffer, ref Size);
					}
				} else {
				
					// Capacity check for a primitive content element, for example 10 content bytes
					// with Size 4: Size becomes 10 and false is returned so the caller can grow
					// the buffer and call again.
					if (Size < (((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).Content ?? new byte[0]).Length) {
						Size = (((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).Content ?? new byte[0]).Length;
						Result = false;
					} else {
						Size = (((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).Content ?? new byte[0]).Length;
						SBUtils.__Global.Move(((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).Content, 0, Buffer, 0, Size);
						Result = true;
					}
				}
			} else {
				// A ContentInfo without content succeeds with Size 0.
				Size = 0;
				Result = true;
			}
			return Result;
		}

		/// <summary>
		/// Same checks as the buffered overload, but the content is passed to PKCS7Data through
		/// AddContentPart instead of being returned; authenticated and signed data receive it,
		/// digested data makes the call return false, and any other object still gets true without
		/// receiving content.
		/// </summary>
		public static bool ProcessContentInfo(TElASN1ConstrainedTag Tag, object PKCS7Data, ref byte [] ContentType)
		{
			byte [] Buffer = null;
			int Size = 0;
			bool Result = false;

			
			if (Tag.TagId != 48) {
				return Result;
			}
			
			if (((TElASN1ConstrainedTag)Tag).Count < 1 | ((TElASN1ConstrainedTag)Tag).Count > 2) {
				return Result;
			}
			
			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained | ((TElASN1ConstrainedTag)Tag).GetField(0).TagId != 6) {
				return Result;
			}

			ContentType = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content;

			if (((TElASN1ConstrainedTag)Tag).Count == 2) {
				
				if (((TElASN1ConstrainedTag)Tag).GetField(1).IsConstrained == false | ((TElASN1ConstrainedTag)Tag).GetField(1).TagId != 160) {
					return Result;
				}

				if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).Count < 1) {
					return Result;
				}

				if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0).IsConstrained) {
					// The constructed content is sized and saved in two passes, then trimmed to
					// Size before it is handed on.
					Size = 0;
					if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0).TagNum == 4) {
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveContentToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveContentToBuffer(ref Buffer, ref Size);
					} else {
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveToBuffer(ref Buffer, ref Size);
						SBUtils.__Global.SetLength(ref Buffer, Size);
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).SaveToBuffer(ref Buffer, ref Size);
					}

					SBUtils.__Global.SetLength(ref Buffer, Size);
					if (PKCS7Data is TElPKCS7AuthenticatedData) {
						((TElPKCS7AuthenticatedData)PKCS7Data).AddContentPart(Buffer, 0, Size);
					} else if (PKCS7Data is TElPKCS7SignedData) {
						((TElPKCS7SignedData)PKCS7Data).AddContentPart(Buffer, 0, Size);
					} else if (PKCS7Data is TElPKCS7DigestedData) {
						Result = false;
						return Result;
					}
					
					Result = true;
				} else {
				
					// A primitive content element is passed on as its DataSource rather than as a
					// copied byte buffer.
					if (PKCS7Data is TElPKCS7AuthenticatedData) {
						((TElPKCS7AuthenticatedData)PKCS7Data).AddContentPart(((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).DataSource);
					} else if (PKCS7Data is TElPKCS7SignedData) {
						((TElPKCS7SignedData)PKCS7Data).AddContentPart(((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(1)).GetField(0)).DataSource);
					} else if (PKCS7Data is TElPKCS7DigestedData) {
						Result = false;
						return Result;
					}

					Result = true;
				}
			} else {
				Size = 0;
				Result = true;
			}
			return Result;
		}
		
		/// <summary>
		/// Appends an algorithm identifier to Tag, which is expected to be empty: the OID, then the
		/// parameters unless they are empty and WriteNullIfParamsAreEmpty is false.
		/// </summary>
		public static void SaveAlgorithmIdentifier(TElASN1ConstrainedTag Tag, byte [] Algorithm, byte [] Params, Byte ImplicitTag, bool WriteNullIfParamsAreEmpty = true)
		{
			TElASN1SimpleTag t = default(TElASN1SimpleTag);
			// ImplicitTag 0 means the plain SEQUENCE tag (48); any other value replaces it.
			if (ImplicitTag == 0) {
				Tag.TagId = 48;
			} else {
				Tag.TagId = ImplicitTag;
			}
			
			t = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
			t.TagId = 6;
			t.Content = SBUtils.__Global.CloneBuffer(Algorithm);

			// With null Params and the flag set, an ASN.1 NULL is written; with non-empty Params
			// the bytes are emitted without an added header; with empty Params and the flag
			// cleared, only the OID is written.
			if ((Params == null ? 0 : Params.Length) > 0 | WriteNullIfParamsAreEmpty) {
				
				t = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
				t.Content = SBUtils.__Global.CloneBuffer(Params);
				if (Params == null || Params.Length == 0) {
					t.TagId = 5; // NULL
				} else {
					// Params already hold a complete encoded element, as
					// ProcessAlgorithmIdentifier produces, so no header is added around them.
					t.WriteHeader = false;
				}
			}
		}

		/// <summary>
		/// Writes a SignerInfo in the field order ProcessSignerInfo reads; it also overwrites
		/// Signer.FVersion to match the issuer type.
		/// </summary>
		public static void SaveSignerInfo(TElASN1ConstrainedTag Tag, TElPKCS7Signer Signer)
		{
			TElASN1ConstrainedTag t1 = default(TElASN1ConstrainedTag);
			TElASN1SimpleTag t2 = default(TElASN1SimpleTag);
			Tag.TagId = 48;
			t2 = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
			t2.TagId = 2;
			// Version 1 goes with issuer and serial number; any other issuer type is written as
			// version 3 with a subject key identifier.
			if (Signer.FIssuer.IssuerType == TSBPKCS7IssuerType.itIssuerAndSerialNumber) {
				Signer.FVersion = 1;
			} else {
				Signer.FVersion = 3;
			}
            
			t2.Content = SBUtils.__Global.GetByteArrayFromByte((byte)Signer.FVersion);
			if (Signer.FVersion == 1) {
				t1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
				SaveIssuerAndSerialNumber(t1, Signer.FIssuer);
			} else {
				// The subject key identifier is written as a primitive [0] tag (128), the form
				// ProcessSignerInfo accepts for version 3.
				t2 = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
				t2.TagId = 128;
				t2.Content = Signer.FIssuer.SubjectKeyIdentifier;
			}
			t1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			// Digest algorithm parameters are never written from here; with null Params and the
			// default flag, the identifier gets a NULL.
			SaveAlgorithmIdentifier(t1, Signer.FDigestAlgorithm, null, 0);
			if (Signer.FAuthenticatedAttributes.Count > 0) {
				t1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
				// SaveAttributes builds the attributes as a SET (49), and the tag is then changed
				// to implicit [0] (160); unauthenticated attributes get [1] (161) the same way
				// below.
				SBPKCS7Utils.__Global.SaveAttributes(t1, Signer.FAuthenticatedAttributes, 49);
				t1.TagId = 160;
			}
			t1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			SaveAlgorithmIdentifier(t1, Signer.FDigestEncryptionAlgorithm, Signer.FDigestEncryptionAlgorithmParams, 0, Signer.FWriteNullInDigestEncryptionAlgID);
			t2 = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
			t2.TagId = 4;
			t2.Content = SBUtils.__Global.CloneBuffer(Signer.FEncryptedDigest);
			if (Signer.FUnauthenticatedAttributes.Count > 0) {
				t1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
				SBPKCS7Utils.__Global.SaveAttributes(t1, Signer.FUnauthenticatedAttributes, 49);
				t1.TagId = 161;
			}
		}

		/// <summary>
		/// Parses a SignerInfo tag into SignerInfo, returning 0 or an error code; fields are read
		/// in order, with the optional [0] attributes shifting later indexes by one.
		/// </summary>
		public static int ProcessSignerInfo(TElASN1CustomTag Tag, TElPKCS7Signer SignerInfo)
		{
			int Result = 0;
			int i = 0;
			int Sz = 0;
			byte[] Buf = null;
			// Resetting first ensures that a parse failing partway leaves no values from an
			// earlier signer mixed with the new ones.
			ResetSigner(SignerInfo);
			Sz = 0;
			// FEncodedValue keeps the complete encoding of the SignerInfo, taken before any
			// validation.
			Tag.SaveToBuffer(ref Buf, ref Sz);
			SBUtils.__Global.SetLength(ref Buf, Sz);
			Tag.SaveToBuffer(ref Buf, ref Sz);
			SBUtils.__Global.SetLength(ref Buf, Sz);
			SignerInfo.FEncodedValue = Buf;
			SignerInfo.FAuthenticatedAttributes.Count = 0;
			SignerInfo.FUnauthenticatedAttributes.Count = 0;
			// The archival value is rebuilt from empty, one accepted field at a time, through
			// AppendArchivalValue.
			SignerInfo.FArchivalEncodedValue = SBUtils.__Global.EmptyBuffer;
			i = 0;

			if (Tag.IsConstrained == false | Tag.TagId != 48) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
			}
			// Version, signer identifier, digest algorithm, signature algorithm and signature make
			// five required fields.
			if (((TElASN1ConstrainedTag)Tag).Count < 5) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
			}
			if (((TElASN1ConstrainedTag)Tag).GetField(0).IsConstrained | ((TElASN1ConstrainedTag)Tag).GetField(0).TagId != 2) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
			}
			// The version INTEGER must be exactly 1 or 3.
			if (SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (SBUtils.TBufferTypeConst)'\u0001') == false & SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (SBUtils.TBufferTypeConst)'\u0003') == false) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO_VERSION;
			}
			AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(0), ref Sz, ref Buf, SignerInfo);

			// FContent also receives the full encoding of the SignerInfo tag.
			Sz = 0;
			Tag.SaveToBuffer(ref SignerInfo.FContent, ref Sz);
			SBUtils.__Global.SetLength(ref SignerInfo.FContent, Sz);
			Tag.SaveToBuffer(ref SignerInfo.FContent, ref Sz);
			SBUtils.__Global.SetLength(ref SignerInfo.FContent, Sz);
			// Result starts at -1, so a version-3 signer whose second field is not a primitive [0]
			// tag returns -1.
			Result = -1;

			if (SBUtils.__Global.CompareContent(((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(0)).Content, (SBUtils.TBufferTypeConst)'\u0001')) {
				
				SignerInfo.FVersion = 1;
				Result = ProcessIssuerAndSerialNumber(((TElASN1ConstrainedTag)Tag).GetField(1), SignerInfo.FIssuer);
			} else if (((TElASN1ConstrainedTag)Tag).GetField(1).CheckType(128, false)) {
				
				SignerInfo.FVersion = 3;
				// For version 3 the key identifier content is taken as is, and the issuer type is
				// switched to match.
				SignerInfo.FIssuer.FSubjectKeyIdentifier = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(1)).Content;
				SignerInfo.FIssuer.IssuerType = TSBPKCS7IssuerType.itSubjectKeyIdentifier;
				Result = 0;
			}
			if (Result != 0) {
				return Result;
			}

			AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(1), ref Sz, ref Buf, SignerInfo);
			Result = ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(2), ref SignerInfo.FDigestAlgorithm, ref SignerInfo.FDigestAlgorithmParams);
			if (Result != 0) {
				return Result;
			}

			AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(2), ref Sz, ref Buf, SignerInfo);
			i = 3;
			// Authenticated attributes are optional; when present at index 3, the signature
			// algorithm moves from index 3 to 4.
			if (((TElASN1ConstrainedTag)Tag).GetField(3).IsConstrained && ((TElASN1ConstrainedTag)Tag).GetField(3).TagId == 160) {
				Result = ProcessAttributes(((TElASN1ConstrainedTag)Tag).GetField(3), SignerInfo.FAuthenticatedAttributes);
				if (Result != 0) {
					return Result;
				}

				Sz = 0;
				SBUtils.__Global.SetLength(ref SignerInfo.FAuthenticatedAttributesPlain, Sz);
				((TElASN1ConstrainedTag)Tag).GetField(3).SaveToBuffer(ref SignerInfo.FAuthenticatedAttributesPlain, ref Sz);
				SBUtils.__Global.SetLength(ref SignerInfo.FAuthenticatedAttributesPlain, Sz);
				((TElASN1ConstrainedTag)Tag).GetField(3).SaveToBuffer(ref SignerInfo.FAuthenticatedAttributesPlain, ref Sz);
				// The first byte of the copy, the [0] tag, is replaced by the SET tag (49), so
				// FAuthenticatedAttributesPlain holds the attributes encoded as a SET rather than
				// in their context-tagged form.
				SignerInfo.FAuthenticatedAttributesPlain[0] = 49;
				i = 4;
				AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(3), ref Sz, ref Buf, SignerInfo);
			}

			Result = ProcessAlgorithmIdentifier(((TElASN1ConstrainedTag)Tag).GetField(i), ref SignerInfo.FDigestEncryptionAlgorithm, ref SignerInfo.FDigestEncryptionAlgorithmParams);
			if (Result != 0) {
				return Result;
			}

			// Records whether the signature algorithm identifier carried a parameters field;
			// SaveSignerInfo passes this on as WriteNullIfParamsAreEmpty.
			SignerInfo.FWriteNullInDigestEncryptionAlgID = ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(i)).Count > 1;
			AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(i), ref Sz, ref Buf, SignerInfo);
			i++;

			// With attributes present, six fields are needed: the signature sits at index 5, after
			// which i becomes 6.
			if (i >= ((TElASN1ConstrainedTag)Tag).Count) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
			}

			if (((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained | ((TElASN1ConstrainedTag)Tag).GetField(i).TagId != 4) {
				return SB_PKCS7_ERROR_INVALID_SIGNER_INFO;
			}

			SignerInfo.FEncryptedDigest = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)Tag).GetField(i)).Content;
			AppendArchivalValue(((TElASN1ConstrainedTag)Tag).GetField(i), ref Sz, ref Buf, SignerInfo);

			i++;

			// The unauthenticated attributes are optional; a SignerInfo that ends right after the
			// signature is complete.
			if (i >= ((TElASN1ConstrainedTag)Tag).Count) {
				return 0;
			}

			// Only a constructed [1] tag (161) is parsed; any other trailing field is ignored, and
			// the result stays 0.
			if (((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained && ((TElASN1ConstrainedTag)Tag).GetField(i).TagId == 161) {
				Result = ProcessAttributes(((TElASN1ConstrainedTag)Tag).GetField(i), SignerInfo.FUnauthenticatedAttributes);
				if (Result != 0) {
					return Result;
				}
			}
			return Result;
		}

		/// <summary>
		/// Fills Attributes from a SET of Attribute SEQUENCEs, storing for each one its OID, the
		/// raw encoding of the whole sequence and the encoding of every value.
		/// </summary>
		public static int ProcessAttributes(TElASN1CustomTag Tag, SBPKCS7Utils.TElPKCS7Attributes Attributes)
		{
			int i = 0;
			int j = 0;
			int Sz = 0;
			byte[] Buf = null;
			byte[] RawAttr = null;
			TElASN1ConstrainedTag t = default(TElASN1ConstrainedTag);
			// Attributes is cleared first; on an error the attributes already read stay in the
			// list.
			Attributes.Count = 0;


			if (Tag.IsConstrained == false) {
				return SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
			}

			for (i = 0; i <= ((TElASN1ConstrainedTag)Tag).Count - 1; i++) {
				if (((TElASN1ConstrainedTag)Tag).GetField(i).IsConstrained == false | ((TElASN1ConstrainedTag)Tag).GetField(i).TagId != 48) {
					return SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
				}

				t = (TElASN1ConstrainedTag)((TElASN1ConstrainedTag)Tag).GetField(i);
				// Each attribute needs at least an OID and a value SET; any fields after these two
				// are not read.
				if (t.Count < 2) {
					return SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
				}
				// The whole attribute sequence is kept encoded so it can be reproduced byte for
				// byte through RawAttributeSequences.
				Sz = 0;
				SBUtils.__Global.SetLength(ref RawAttr, Sz);
				t.SaveToBuffer(ref RawAttr, ref Sz);
				SBUtils.__Global.SetLength(ref RawAttr, Sz);
				t.SaveToBuffer(ref RawAttr, ref Sz);

				if (t.GetField(0).IsConstrained | t.GetField(0).TagId != 6) {
					return SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
				}

				// AttributeValues
				if (t.GetField(1).IsConstrained == false | t.GetField(1).TagId != 49) {
					return SB_PKCS7_ERROR_INVALID_ATTRIBUTES;
				}

				// The list grows before it is indexed, so index i exists for the setters that
				// follow.
				Attributes.Count = i + 1;
				Attributes[i] = SBUtils.__Global.CloneBuffer(((TElASN1SimpleTag)t.GetField(0)).Content);
				Attributes.set_RawAttributeSequences(i, SBUtils.__Global.CloneBuffer(RawAttr));
				t = (TElASN1ConstrainedTag)t.GetField(1);
				// Each value is stored as its complete encoding, header included, in the order it
				// appears in the SET.
				for (j = 0; j <= ((TElASN1ConstrainedTag)t).Count - 1; j++) {
					Sz = 0;
					SBUtils.__Global.SetLength(ref Buf, Sz);
					((TElASN1ConstrainedTag)t).GetField(j).SaveToBuffer(ref Buf, ref Sz);
					SBUtils.__Global.SetLength(ref Buf, Sz);
					((TElASN1ConstrainedTag)t).GetField(j).SaveToBuffer(ref Buf, ref Sz);
					Attributes.get_Values(i).Add(Buf);
				}
			}
			return 0;
		}

		/// <summary>
		/// Zero means success and returns quietly; any other code is thrown with its number in the
		/// message.
		/// </summary>
		public static void RaisePKCS7Error(int ErrorCode)
		{
			if (ErrorCode != 0) {
				throw new EElPKCS7Error("PKCS#7 error#" + ErrorCode.ToString());
			}
		}

		/// <summary>
		/// Writes a SEQUENCE of the issuer Name followed by the serial number INTEGER, rebuilding
		/// relative distinguished names from the group numbers.
		/// </summary>
		internal static void SaveIssuerAndSerialNumber(TElASN1ConstrainedTag Tag, TElPKCS7Issuer Issuer)
		{
			TElASN1ConstrainedTag c1 = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag c2 = default(TElASN1ConstrainedTag);
			TElASN1ConstrainedTag c3 = default(TElASN1ConstrainedTag);
			TElASN1SimpleTag t = default(TElASN1SimpleTag);
			int i = 0;
			int j = -1;

			Tag.TagId = 48;
			c1 = ((TElASN1ConstrainedTag)Tag.GetField(Tag.AddField(true)));
			c1.TagId = 48;
			c3 = null;

			for (i = 0; i <= Issuer.Issuer.Count - 1; i++) {
				// A new SET starts whenever the group number differs from the previous entry;
				// groups 0,0,1 give two SETs, the first holding two pairs, while 0,1,0 gives
				// three.
				if (Issuer.Issuer.get_Groups(i) != j | c3 == null) {
					c3 = ((TElASN1ConstrainedTag)c1.GetField(c1.AddField(true)));
					c3.TagId = 49;
					j = Issuer.Issuer.get_Groups(i);
				}
				c2 = ((TElASN1ConstrainedTag)c3.GetField(c3.AddField(true)));
				c2.TagId = 48;
				t = ((TElASN1SimpleTag)c2.GetField(c2.AddField(false)));
				t.TagId = 6;
				t.Content = SBUtils.__Global.CloneBuffer(Issuer.Issuer.get_OIDs(i));
				t = ((TElASN1SimpleTag)c2.GetField(c2.AddField(false)));
				// The value's tag id is taken from the stored tag, so it is written with the same
				// string type it was read with.
				t.TagId = (byte)Issuer.Issuer.get_Tags(i);
				t.Content = SBUtils.__Global.CloneBuffer(Issuer.Issuer[i]);
			}

			t = ((TElASN1SimpleTag)Tag.GetField(Tag.AddField(false)));
			t.TagId = 2;
			t.Content = SBUtils.__Global.CloneBuffer(Issuer.SerialNumber);
		}

		/// <summary>
		/// Reads an IssuerAndSerialNumber into Issuer, returning 0 or
		/// SB_PKCS7_ERROR_INVALID_ISSUER; name entries are appended to Issuer.Issuer without
		/// clearing it first, which ResetSigner does on the signer path.
		/// </summary>
		internal static int ProcessIssuerAndSerialNumber(TElASN1CustomTag Tag, TElPKCS7Issuer Issuer)
		{
			int Result = 0;
			TElASN1CustomTag t = default(TElASN1CustomTag);
			int i = 0;
			int j = 0;
			int Sz = 0;
			byte TagId = 0;
			byte[] Buf = null;

			if (Tag.IsConstrained == false | Tag.TagId != 48) {
				return SB_PKCS7_ERROR_INVALID_ISSUER;
			}

			if (((TElASN1ConstrainedTag)Tag).Count < 2) {
				return SB_PKCS7_ERROR_INVALID_ISSUER;
			}

			t = ((TElASN1ConstrainedTag)Tag).GetField(0);
			if (t.IsConstrained == false | t.TagId != 48) {
				return SB_PKCS7_ERROR_INVALID_ISSUER;
			}

			// Each RDN must be a non-empty SET, and each of its entries must be a SEQUENCE of
			// exactly an OID and a value.
			for (i = 0; i <= ((TElASN1ConstrainedTag)t).Count - 1; i++) {
				// Name ::= CHOICE { // only RDNSequence is supported }
				// RDNSequence ::= SEQUENCE OF RelativeDistinguishedName
				// RelativeDistinguishedName ::= SET OF AttributeTypeAndValue
				// AttributeTypeAndValue ::= SEQUENCE {
				//   type    AttributeType,
				//   value   AttributeValue }
				// AttributeType ::= OBJECT IDENTIFIER
				// AttributeValue ::= ANY DEFINED BY AttributeType
				if (((TElASN1ConstrainedTag)t).GetField(i).IsConstrained == false | ((TElASN1ConstrainedTag)t).GetField(i).TagId != 49) {
					return SB_PKCS7_ERROR_INVALID_ISSUER;
				}
				if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).Count < 1) {
					return SB_PKCS7_ERROR_INVALID_ISSUER;
				}
				for (j = 0; j <= ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).Count - 1; j++) {
					if (((TElASN1CustomTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).IsConstrained == false | ((TElASN1CustomTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).TagId != 48) {
						return SB_PKCS7_ERROR_INVALID_ISSUER;
					}
					if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).Count != 2) {
						return SB_PKCS7_ERROR_INVALID_ISSUER;
					}
					if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(0).IsConstrained | ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(0).TagId != 6) {
						return SB_PKCS7_ERROR_INVALID_ISSUER;
					}
					// A constructed value is stored as its full encoding and recorded with tag id
					// 4; a primitive value keeps its content and its own tag id.
					if (((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(1).IsConstrained) {
						Sz = 0;
						SBUtils.__Global.SetLength(ref Buf, Sz);
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(1).SaveToBuffer(ref Buf, ref Sz);
						SBUtils.__Global.SetLength(ref Buf, Sz);
						((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(1).SaveToBuffer(ref Buf, ref Sz);
						TagId = 4;
					} else {
						Buf = ((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(1)).Content;
						TagId = ((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(1).TagId;
					}
					// The list grows by one, then the new last slot receives the OID, the value,
					// the tag and the group.
					Issuer.Issuer.Count = Issuer.Issuer.Count + 1;
					Issuer.Issuer.set_OIDs(Issuer.Issuer.Count - 1, ((TElASN1SimpleTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)((TElASN1ConstrainedTag)t).GetField(i)).GetField(j)).GetField(0)).Content);
					Issuer.Issuer[Issuer.Issuer.Count - 1] = Buf;
					Issuer.Issuer.set_Tags(Issuer.Issuer.Count - 1, TagId);
					// The group is the RDN index i, so SaveIssuerAndSerialNumber can put entries
					// that shared a SET back into one SET.
					Issuer.Issuer.set_Groups(Issuer.Issuer.Count - 1, i);
				}
			}
			
			// CertificateSerialNumber ::= INTEGER
			t = ((TElASN1ConstrainedTag)Tag).GetField(1);
			if (t.IsConstrained | t.TagId != 2) {
				return SB_PKCS7_ERROR_INVALID_ISSUER;
			}
			// The serial number is taken as the INTEGER's content bytes; the issuer type is set
			// only after every check has passed.
			Issuer.SerialNumber = ((TElASN1SimpleTag)t).Content;

			Issuer.FIssuerType = TSBPKCS7IssuerType.itIssuerAndSerialNumber;
			return 0;
		}

		/// <summary>
		/// Encodes one tag in two passes and appends its bytes to the signer's archival value; Sz
		/// and Buf are scratch space, and their earlier values are overwritten.
		/// </summary>
		private static void AppendArchivalValue(TElASN1CustomTag CustomTag, ref int Sz, ref byte [] Buf, TElPKCS7Signer SignerInfo)
		{
			Sz = 0;
			CustomTag.SaveToBuffer(ref Buf, ref Sz);
			SBUtils.__Global.SetLength(ref Buf, Sz);
			CustomTag.SaveToBuffer(ref Buf, ref Sz);
			SBUtils.__Global.SetLength(ref Buf, Sz);
			// The cast to TBufferTypeConst lets + join the existing archival bytes and the new
			// encoding before the result is converted back to a byte array.
			SignerInfo.FArchivalEncodedValue = (byte[])((SBUtils.TBufferTypeConst)SignerInfo.FArchivalEncodedValue + Buf);
		}

		/// <summary>
		/// Appends an OID tag and then a SET tag whose content is AttrValue to the archival value,
		/// each encoded in two passes.
		/// </summary>
		private static void AppendArchivalAttribute(byte [] AttrOID, byte [] AttrValue, ref int Sz, TElPKCS7Signer SignerInfo)
		{
			TElASN1SimpleTag aTag = new TElASN1SimpleTag();

			try {
				aTag.Content = AttrOID;
				aTag.TagId = 6;
				Sz = 0;
				byte[] Buf = null;
				aTag.SaveToBuffer(ref Buf, ref Sz);
				SBUtils.__Global.SetLength(ref Buf, Sz);
				aTag.SaveToBuffer(ref Buf, ref Sz);
				SBUtils.__Global.SetLength(ref Buf, Sz);
				SignerInfo.FArchivalEncodedValue = (byte[])((SBUtils.TBufferTypeConst)SignerInfo.FArchivalEncodedValue + Buf);

				aTag.Content = SBUtils.__Global.CloneBuffer(AttrValue);
				// The same tag object is reused with new content and id; AttrValue is cloned so
				// the tag does not hold the caller's array.
				aTag.TagId = 49;
				Sz = 0;
				aTag.SaveToBuffer(ref Buf, ref Sz);
				SBUtils.__Global.SetLength(ref Buf, Sz);
				aTag.SaveToBuffer(ref Buf, ref Sz);
				SBUtils.__Global.SetLength(ref Buf, Sz);
				SignerInfo.FArchivalEncodedValue = (byte[])((SBUtils.TBufferTypeConst)SignerInfo.FArchivalEncodedValue + Buf);
			} finally {
				// FreeAndNil takes an object reference, so the tag is passed through a local and
				// read back afterwards.
				object TagObject = aTag;
				SBUtils.__Global.FreeAndNil(ref TagObject);
				aTag = TagObject as TElASN1SimpleTag;
			}
		}

		/// <summary>
		/// Returns every parsed field of a signer to empty and clears its issuer name list, so the
		/// next parse starts from nothing.
		/// </summary>
		private static void ResetSigner(TElPKCS7Signer SignerInfo)
		{
			SignerInfo.FVersion = 0;
			SignerInfo.FIssuer.FIssuer.Clear();
			SignerInfo.FIssuer.FSerialNumber = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FIssuer.FSubjectKeyIdentifier = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FDigestAlgorithm = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FDigestAlgorithmParams = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FAuthenticatedAttributes.Count = 0;
			SignerInfo.FUnauthenticatedAttributes.Count = 0;
			SignerInfo.FDigestEncryptionAlgorithm = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FDigestEncryptionAlgorithmParams = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FEncryptedDigest = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FAuthenticatedAttributesPlain = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FContent = SBUtils.__Global.EmptyArray;
			SignerInfo.FEncodedValue = SBUtils.__Global.EmptyBuffer;
			SignerInfo.FArchivalEncodedValue = SBUtils.__Global.EmptyBuffer;
		}
    }
}
