/*
 * Parses a DER-encoded OCSP response into objects and checks its signature. TElOCSPResponse.Load
 * accepts either the outer response wrapper or a bare basic response. It keeps the raw bytes and
 * re-encodes the signed ResponseData for later verification. It passes each entry of the responses
 * list to TElOCSPSingleResponse.LoadFromTag and writes the responder name or key hash into a
 * TElOCSPResponderID. After a load, FindResponse matches entries to a certificate or PKCS#7
 * signer, and Validate finds a signer certificate (given by the caller, embedded, or supplied by
 * OnCertificateNeeded) and verifies the stored signature.
 */
namespace SBOCSPClient
{
	#pragma warning disable 1573
	#pragma warning disable 1591

	/// <summary>
	/// Holds the responder identification read from a response, either a distinguished name or a
	/// key hash; Load fills one and leaves the other cleared. The name object is created once in
	/// the constructor and reused, so Clear empties it rather than replacing it.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElOCSPResponderID : SBUtils.TSBDisposableBase
	{
		/// <summary>
		/// Owned by this instance: created in the constructor and freed in Dispose when Disposing
		/// is true. TElOCSPResponse.Load writes this field directly.
		/// </summary>
		protected internal SBRDN.TElRelativeDistinguishedName FName;
		/// <summary>
		/// Set to the raw OCTET STRING content of a by-key responder ID;
		/// TElOCSPResponse.IsSignerCertificate compares by hash only when this is exactly 20 bytes
		/// long.
		/// </summary>
		protected internal byte[] FSHA1KeyHash;
		/// <summary>
		/// FreeAndNil takes an object by reference, so the field goes through a local and is
		/// written back, leaving it null after the free; base.Dispose runs in finally even if
		/// freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						object a = FName;
						SBUtils.__Global.FreeAndNil(ref a);
						FName = a as SBRDN.TElRelativeDistinguishedName;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElOCSPResponderID()
		{
			FName = new SBRDN.TElRelativeDistinguishedName();
		}
		
		/// <summary>
		/// Resets both identifier forms so a reused instance keeps nothing from a previous
		/// response.
		/// </summary>
		public void Clear()
		{
			FSHA1KeyHash = SBUtils.__Global.EmptyBuffer;
			FName.Clear();
		}
		
		public SBRDN.TElRelativeDistinguishedName Name
		{
			get
			{
				return FName;
			}
		}
		public byte[] SHA1KeyHash
		{
			get
			{
				return FSHA1KeyHash;
			}
			set
			{
				FSHA1KeyHash = value;
			}
		}
	}

	/// <summary>
	/// Holds one entry of a response's per-certificate status list: the hashes and serial that
	/// identify the certificate, its status, its update times and, when revoked, the revocation
	/// time and reason bits. Only LoadFromTag fills it, since every property is read-only.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElOCSPSingleResponse
	{
		/// <summary>
		/// Library hash-algorithm code taken from the entry's AlgorithmIdentifier OID; CertMatches
		/// and SignerMatches recompute the identifier hashes with it.
		/// </summary>
		private int FHashAlgorithm;
		private byte[] FIssuerNameHash;
		private byte[] FIssuerKeyHash;
		private byte[] FSerialNumber;
		/// <summary>
		/// Set to 0 when the status field is [0] primitive, 1 when it is [1] constructed, and 2 for
		/// any other tag.
		/// </summary>
		private short FCertStatus;
		private System.DateTime FThisUpdate;
		private System.DateTime FNextUpdate;
		private System.DateTime FRevocationTime;
		/// <summary>
		/// Bit set remapped from the encoded reason integer by LoadFromTag; 0 when no reason is
		/// present.
		/// </summary>
		private int FRevocationReasons;
		
		/// <summary>
		/// Expects a SEQUENCE of at least three elements: a certificate-identifier SEQUENCE, a
		/// status field and a GeneralizedTime this-update, optionally followed by a [0]
		/// next-update. Any structural mismatch raises EElOCSPError, and fields set before the
		/// throw stay set.
		/// </summary>
		public void LoadFromTag(SBASN1Tree.TElASN1ConstrainedTag Tag)
		{
			if (Tag.TagId != 48)
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			if ((Tag.Count < 3) || !Tag.GetField(0).CheckType(48, true) || !Tag.GetField(2).CheckType(24, false))
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			
			SBASN1Tree.TElASN1ConstrainedTag Idr = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			
			// check the content of the internal structure
			if (Idr.Count != 4)
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			// The identifier must have exactly four elements in this order: an algorithm SEQUENCE,
			// two OCTET STRINGs (name hash, then key hash) and an INTEGER serial.
			if (!Idr.GetField(0).CheckType(48, true) || !Idr.GetField(1).CheckType(4, false) || !Idr.GetField(2).CheckType(4, false) || !Idr.GetField(3).CheckType(2, false))
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			
			byte[] Dummy = null, Dummy1 = null;
			// Only the algorithm OID is kept; the parameters land in Dummy1 and are dropped. A
			// non-zero return means the identifier could not be processed.
			if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(Idr.GetField(0), ref Dummy, ref Dummy1, false) != 0)
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			FHashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(Dummy);
			
			// Contents are stored as received; the serial is the raw INTEGER content, which
			// CertMatches later compares through SerialNumberCorresponds.
			FIssuerNameHash = (Idr.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
			FIssuerKeyHash = (Idr.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
			FSerialNumber = (Idr.GetField(3) as SBASN1Tree.TElASN1SimpleTag).Content;
			
			// Starting at 2 means a status tag that is neither [0] primitive nor [1] constructed
			// still gives a defined value instead of an error.
			FCertStatus = 2;
			if (Tag.GetField(1).CheckType(128, false))
				FCertStatus = 0;
			else if (Tag.GetField(1).CheckType(161, true))
			{
				FCertStatus = 1;
				Idr = (Tag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
				if (Idr.Count < 1)
					throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
				
				// The revocation time is read only if the first element is a GeneralizedTime;
				// otherwise RevocationTime keeps its earlier value, which is default DateTime on a
				// fresh instance.
				if (Idr.GetField(0).CheckType(24, false))
					FRevocationTime = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Idr.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content));
				
				FRevocationReasons = 0;
				// The reason is optional and is read only when an explicit [0] wrapper holds
				// exactly one primitive element.
				if ((Idr.Count > 1) && Idr.GetField(1).CheckType(160, true))
				{
					Idr = (Idr.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
					if ((Idr.Count == 1) && !Idr.GetField(0).IsConstrained)
					{
						// The integer is remapped bit by bit: 1024 down to 128 pass through
						// unchanged, while 64, 32, 16, 8, 4 and 2 become 2, 4, 8, 16, 32 and 64.
						// For example, I = 96 (64 + 32) gives P = 6, and I = 1 gives P = 0 because
						// bit 1 has no mapping.
						int I = SBASN1Tree.__Global.ASN1ReadInteger(Idr.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
						int P = 0;
						if ((I & 1024) == 1024)
							P |= 1024;
						if ((I & 512) == 512)
							P |= 512;
						if ((I & 256) == 256)
							P |= 256;
						if ((I & 128) == 128)
							P |= 128;
						if ((I & 64) == 64)
							P |= 2;
						if ((I & 32) == 32)
							P |= 4;
						if ((I & 16) == 16)
							P |= 8;
						if ((I & 8) == 8)
							P |= 16;
						if ((I & 4) == 4)
							P |= 32;
						if ((I & 2) == 2)
							P |= 64;
						FRevocationReasons = P;
					}
				}
			}
			
			if (!Tag.GetField(2).CheckType(24, false))
				throw new SBOCSPCommon.EElOCSPError("Invalid single OCSP response");
			
			FThisUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Tag.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content));
			int i = 3;
			// FromOADate(0) stays as the value unless a [0] wrapper holding a single
			// GeneralizedTime follows, so callers can compare against it to detect that the
			// next-update is absent.
			FNextUpdate = System.DateTime.FromOADate(0);
			if ((i < Tag.Count) && Tag.GetField(i).CheckType(160, true))
			{
				Idr = (Tag.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
				if ((Idr.Count == 1) && Idr.GetField(0).CheckType(24, false))
					FNextUpdate = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((Idr.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content));
			}
		}
		
		/// <summary>
		/// Recomputes the certificate's name and key hashes with this entry's hash algorithm
		/// through GetOCSPCertID, then requires both the name hash and the serial to match. The key
		/// hash is compared only when Issuer is given; with Issuer null, name hash and serial alone
		/// decide. Any exception is swallowed and yields false.
		/// </summary>
		public bool CertMatches(SBX509.TElX509Certificate Cert, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer)
		{
			bool result = false;
			try
			{
				byte[] NmHash = null;
				byte[] KeyHash = null;
				__Global.GetOCSPCertID(Cert, Issuer, FHashAlgorithm, ref NmHash, ref KeyHash);
				if (SBUtils.__Global.CompareContent(NmHash, FIssuerNameHash) && SBX509.__Global.SerialNumberCorresponds(Cert, FSerialNumber))
				{
					if (Issuer != null)
						result = SBUtils.__Global.CompareContent(KeyHash, FIssuerKeyHash);
					else
						result = true;
				}
			}
			catch
			{
			}
			
			return result;
		}
		
		/// <summary>
		/// Matches the same way as CertMatches, but takes the serial from the PKCS#7 issuer record
		/// and compares it byte for byte with CompareContent instead of SerialNumberCorresponds.
		/// </summary>
		public bool SignerMatches(SBPKCS7.TElPKCS7Issuer Signer, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer)
		{
			bool result = false;
			try
			{
				byte[] NmHash = null;
				byte[] KeyHash = null;
				__Global.GetOCSPCertID(Signer, Issuer, FHashAlgorithm, ref NmHash, ref KeyHash);
				if (SBUtils.__Global.CompareContent(NmHash, FIssuerNameHash) && SBUtils.__Global.CompareContent(Signer.SerialNumber, FSerialNumber))
				{
					if (Issuer != null)
						result = SBUtils.__Global.CompareContent(KeyHash, FIssuerKeyHash);
					else
						result = true;
				}
			}
			catch
			{
			}
			
			return result;
		}
		
		public TElOCSPSingleResponse()
		{
		}
		
		public int HashAlgorithm
		{
			get
			{
				return FHashAlgorithm;
			}
		}
		public byte[] IssuerNameHash
		{
			get
			{
				return FIssuerNameHash;
			}
		}
		public byte[] IssuerKeyHash
		{
			get
			{
				return FIssuerKeyHash;
			}
		}
		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}
		}
		public short CertStatus
		{
			get
			{
				return FCertStatus;
			}
		}
		public System.DateTime ThisUpdate
		{
			get
			{
				return FThisUpdate;
			}
		}
		public System.DateTime NextUpdate
		{
			get
			{
				return FNextUpdate;
			}
		}
		public System.DateTime RevocationTime
		{
			get
			{
				return FRevocationTime;
			}
		}
		public int RevocationReasons
		{
			get
			{
				return FRevocationReasons;
			}
		}
	}

	/// <summary>
	/// Holds one parsed OCSP response. Load is the only member that fills it, Clear resets the
	/// parsed fields, and the other members read what Load left. It owns the certificate storage,
	/// the responder ID and the response list, and frees all three in Dispose.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	public class TElOCSPResponse : SBUtils.TSBDisposableBase
	{
		private int FSignatureAlgorithm;
		private SBCustomCertStorage.TElMemoryCertStorage FCertificates;
		private TElOCSPResponderID FResponderID;
		private System.DateTime FProducedAt;
		private SBUtils.ArrayList FResponses;
		/// <summary>
		/// The bytes passed to Load, cut to the length the top-level parser reported; Save,
		/// EqualsTo and Assign all work from this buffer.
		/// </summary>
		private byte[] FData;
		/// <summary>
		/// The basic-response encoding: the unwrapped inner DER when the input had a two-element
		/// wrapper, otherwise a copy of FData. SaveBasic returns it.
		/// </summary>
		private byte[] FDataBasic;
		/// <summary>
		/// The re-encoded ResponseData SEQUENCE, which is the byte range Validate checks the
		/// signature over.
		/// </summary>
		private byte[] FTBS;
		private byte[] FSig;
		/// <summary>
		/// Copy of FSignatureAlgorithm; Validate derives the hash algorithm from it, while
		/// FSigAlgOID selects the public-key implementation.
		/// </summary>
		private int FSigAlg;
		private byte[] FSigAlgOID;
		/// <summary>
		/// Called by GetSignerCertificate when no embedded certificate matches the responder ID;
		/// the handler may supply the certificate through its ref argument.
		/// </summary>
		private SBCMSUtils.TSBCMSCertificateNeededEvent FOnCertificateNeeded;
		
		private int GetResponseCount()
		{
			return FResponses.Count;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		public TElOCSPSingleResponse GetResponse(int Index)
		{
			return FResponses[Index] as TElOCSPSingleResponse;
		}
		
		protected override void Dispose(bool Disposing)
		{
			TElOCSPResponse Self = this;
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						// Clear runs first so the list and the storage are emptied before those
						// objects are freed.
						Self.Clear();
						object a = FCertificates;
						SBUtils.__Global.FreeAndNil(ref a);
						FCertificates = a as SBCustomCertStorage.TElMemoryCertStorage;
						a = FResponderID;
						SBUtils.__Global.FreeAndNil(ref a);
						FResponderID = a as TElOCSPResponderID;
						a = FResponses;
						SBUtils.__Global.FreeAndNil(ref a);
						FResponses = a as SBUtils.ArrayList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		public TElOCSPResponse()
		{
			FCertificates = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FResponderID = new TElOCSPResponderID();
			FResponses = new SBUtils.ArrayList();
		}
		
		public void Clear()
		{
			FResponses.Clear();
			FCertificates.Clear();
			FSignatureAlgorithm = 32767;
			FResponderID.Clear();
			FProducedAt = System.DateTime.FromOADate(0);
			FTBS = SBUtils.__Global.EmptyArray;
			FSig = SBUtils.__Global.EmptyArray;
			FSigAlg = 32767;
		}
		
		/// <summary>
		/// Copies by re-parsing: the source's raw bytes are cloned and passed to Load, so this
		/// instance builds its own responses, certificates and responder ID instead of sharing the
		/// source's objects. A source with no loaded data gives Load a size of 0.
		/// </summary>
		public void Assign(TElOCSPResponse Source)
		{
			byte[] Data = SBUtils.__Global.CloneArray(Source.FData);
			TElOCSPResponse Self = this;
			Self.Load(Data, 0, Data != null ? Data.Length : 0);
		}

		/// <summary>
		/// Accepts either a two-element outer SEQUENCE whose second element wraps a basic-response
		/// OID and an OCTET STRING of DER, or the basic-response SEQUENCE itself. Any structural
		/// mismatch throws EElOCSPError, and fields filled before the throw stay set. The parse
		/// tree is freed in finally in every case.
		/// </summary>
		public void Load(byte[] Buffer, int StartIndex, int Size)
		{
			TElOCSPResponse AS = this;
			AS.Clear();
			
			// Size bytes from StartIndex are copied first, so Buffer must hold them or Move fails
			// before any parsing begins.
			SBUtils.__Global.SetLength(ref FData, Size);
			SBUtils.__Global.Move(Buffer as System.Array, StartIndex, FData as System.Array, 0, FData != null ? FData.Length : 0);
			SBASN1Tree.TElASN1ConstrainedTag Tag = new SBASN1Tree.TElASN1ConstrainedTag();
			SBASN1Tree.TElASN1ConstrainedTag Seq, ExtSeq, DERSeq;
			SBASN1Tree.TElASN1SimpleTag BasicResp;
			
			int i, Cnt, j;
			TElOCSPSingleResponse Response;
			byte[] SigAlgOid = null, SigAlgParams = null, CertDER = null, DER = null;
			
			SBX509.TElX509Certificate Cert;
			int Ret;
			
			// parse structure in the context of the top-level structure first
			object Obj;
			try
			{
				// Parsing runs over the caller's buffer, not FData. A return of -1 means failure;
				// otherwise FData is cut to Ret bytes, so with Size 500 and Ret 480, FData keeps
				// its first 480 bytes.
				Ret = Tag.LoadFromBufferSingle(Buffer, StartIndex, Size);
				
				if (Ret == -1)
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				
				SBUtils.__Global.SetLength(ref FData, Ret);
				if ((Tag.Count != 1) || !Tag.GetField(0).CheckType(48, true))
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				Seq = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				
				// check the content of the top-level structure
				if (Seq.Count == 2)
				{
					// A two-element top-level SEQUENCE is treated as the outer wrapper. Element 0
					// must be a non-empty primitive, and element 1 is followed down two
					// constructed levels to an OID and an OCTET STRING holding the basic response.
					BasicResp = (Seq.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
					if ((BasicResp == null) || ((BasicResp.Content == null) || (BasicResp.Content.Length == 0)))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					// parse the DER
					Seq = (Seq.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
					if (Seq == null || Seq.Count < 1)
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					Seq = (Seq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
					if (Seq == null || Seq.Count < 1)
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					BasicResp = (Seq.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
					if ((BasicResp == null) || ((BasicResp.Content == null) || (BasicResp.Content.Length == 0)))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					if (!SBUtils.__Global.CompareMem(BasicResp.Content, SBOCSPCommon.__Global.SB_OCSP_OID_BASIC_RESPONSE.Data))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					BasicResp = (Seq.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
					if ((BasicResp == null) || ((BasicResp.Content == null) || (BasicResp.Content.Length == 0)))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					// parse the DER now
					SBUtils.__Global.SetLength(ref DER, BasicResp.Content != null ? BasicResp.Content.Length : 0);
					// The OCTET STRING content is copied out because the tree that holds it is
					// freed in the next step.
					SBUtils.__Global.Move(BasicResp.Content as System.Array, 0, DER as System.Array, 0, BasicResp.Content != null ? BasicResp.Content.Length : 0);
					// The outer tree is freed and replaced by a fresh one that parses DER. Seq is
					// then taken from the new tree, and the finally block frees whichever tree Tag
					// holds at that point.
					Obj = Tag;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Tag = Obj as SBASN1Tree.TElASN1ConstrainedTag;
					Tag = new SBASN1Tree.TElASN1ConstrainedTag();
					if (!Tag.LoadFromBuffer(DER, 0, DER != null ? DER.Length : 0))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					if ((Tag.Count != 1) || !Tag.GetField(0).CheckType(48, true))
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					
					FDataBasic = SBUtils.__Global.CloneArray(DER);
					Seq = (Tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				}
				else
					FDataBasic = SBUtils.__Global.CloneArray(FData);
				
				// The basic response must have three or four elements: the ResponseData SEQUENCE,
				// the signature AlgorithmIdentifier SEQUENCE, the signature BIT STRING and an
				// optional certificates field.
				if ((Seq.Count < 3) || (Seq.Count > 4) || !Seq.GetField(0).CheckType(48, true) || !Seq.GetField(1).CheckType(48, true) || !Seq.GetField(2).CheckType(3, false))
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				DERSeq = (Seq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				i = 0;
				// The first SaveToBuffer call, starting from i = 0, yields the length in i; the
				// buffer is sized to it, and the second call writes the encoding. The same
				// two-pass pattern sizes CertDER and the public key blob further on.
				DERSeq.SaveToBuffer(ref FTBS, ref i);
				SBUtils.__Global.SetLength(ref FTBS, i);
				DERSeq.SaveToBuffer(ref FTBS, ref i);
				SBUtils.__Global.SetLength(ref FTBS, i);
				
				// check the content of the ResponseData
				i = 0;
				
				// i walks through ResponseData field by field, and each required field has a
				// bounds check first, so a truncated sequence throws instead of reading past its
				// end.
				if (i >= DERSeq.Count)
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				// skip version field if any
				if (DERSeq.GetField(i).CheckType(160, true))
					i += 1;
				
				if (i >= DERSeq.Count)
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				// get ResponderId
				FResponderID.FName.Clear();
				FResponderID.FSHA1KeyHash = SBUtils.__Global.EmptyBuffer;
				// The responder ID is either [1] wrapping a Name SEQUENCE or [2] wrapping a
				// key-hash OCTET STRING. Any other tag, or a wrapper that does not hold exactly
				// one element of the expected type, is an error.
				if (DERSeq.GetField(i).CheckType(161, true))
				{
					ExtSeq = (DERSeq.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
					if ((ExtSeq.Count == 1) && ExtSeq.GetField(0).CheckType(48, true))
						FResponderID.FName.LoadFromTag(ExtSeq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag, false);
					else
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					i += 1;
				}
				else if (DERSeq.GetField(i).CheckType(162, true))
				{
					ExtSeq = (DERSeq.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
					if ((ExtSeq.Count == 1) && ExtSeq.GetField(0).CheckType(4, false))
						FResponderID.FSHA1KeyHash = (ExtSeq.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content;
					else
						throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
					i += 1;
				}
				else
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				if (i >= DERSeq.Count)
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				// get ProducedAt
				if (DERSeq.GetField(i).CheckType(24, false))
					FProducedAt = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes((DERSeq.GetField(i) as SBASN1Tree.TElASN1SimpleTag).Content));
				else
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				i += 1;
				
				if (i >= DERSeq.Count)
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				
				// get responses
				if (DERSeq.GetField(i).CheckType(48, true))
				{
					ExtSeq = (DERSeq.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
					// List elements that are not SEQUENCEs are skipped silently. A SEQUENCE that
					// fails LoadFromTag is freed and its exception rethrown, which ends Load with
					// the earlier entries already in FResponses.
					Cnt = ExtSeq.Count - 1;
					for (j = 0; j <= Cnt; j++)
					{
						if (ExtSeq.GetField(j).CheckType(48, true))
						{
							Response = new TElOCSPSingleResponse();
							try
							{
								Response.LoadFromTag(ExtSeq.GetField(j) as SBASN1Tree.TElASN1ConstrainedTag);
								FResponses.Add(Response);
							}
							catch
							{
								Obj = Response;
								SBUtils.__Global.FreeAndNil(ref Obj);
								Response = Obj as TElOCSPSingleResponse;
								throw;
							}
						}
					}
				}
				else
					throw new SBOCSPCommon.EElOCSPError("Invalid OCSP response");
				i += 1;
				
				// skip response extensions
				if ((i < DERSeq.Count) && DERSeq.GetField(i).CheckType(161, true))
				{
				}
				
				// The signature algorithm OID and parameters come from the second top-level
				// element; the parameters are not kept.
				DERSeq = (Seq.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
				if (SBPKCS7.__Global.ProcessAlgorithmIdentifier(DERSeq, ref SigAlgOid, ref SigAlgParams, false) != 0)
					throw new SBOCSPCommon.EElOCSPError("Unsupported signature algorithm");
				
				FSignatureAlgorithm = SBUtils.__Global.GetAlgorithmByOID(SigAlgOid, false);
				FSigAlg = FSignatureAlgorithm;
				FSigAlgOID = SigAlgOid;
				// The BIT STRING content is stored as the signature exactly as the tag holds it.
				FSig = (Seq.GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content;
				// An optional [0] wrapper holding one SEQUENCE of certificates; each certificate
				// is re-encoded and loaded on its own.
				if ((Seq.Count > 3) && Seq.GetField(3).CheckType(160, true))
				{
					DERSeq = (Seq.GetField(3) as SBASN1Tree.TElASN1ConstrainedTag);
					if ((DERSeq.Count == 1) && DERSeq.GetField(0).CheckType(48, true))
					{
						DERSeq = (DERSeq.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
						Cnt = DERSeq.Count - 1;
						for (j = 0; j <= Cnt; j++)
						{
							i = 0;
							DERSeq.GetField(j).SaveToBuffer(ref CertDER, ref i);
							SBUtils.__Global.SetLength(ref CertDER, i);
							DERSeq.GetField(j).SaveToBuffer(ref CertDER, ref i);
							
							// A certificate that fails to load or to be added is skipped by the
							// empty catch, so one bad entry does not fail the response. The local
							// Cert is freed in finally whether or not Add succeeded.
							try
							{
								Cert = new SBX509.TElX509Certificate(null);
								try
								{
									Cert.LoadFromBuffer(CertDER, 0, i);
									FCertificates.Add(Cert, true);
								}
								finally
								{
									Obj = Cert;
									SBUtils.__Global.FreeAndNil(ref Obj);
									Cert = Obj as SBX509.TElX509Certificate;
								}
							}
							catch
							{
							}
						}
					}
				}
			}
			finally
			{
				Obj = Tag;
				SBUtils.__Global.FreeAndNil(ref Obj);
				Tag = Obj as SBASN1Tree.TElASN1ConstrainedTag;
			}
		}

		/// <summary>
		/// Size is both input and output: on entry it is the room in Buffer from StartIndex, and on
		/// exit it is the length of FData. If the room is too small, nothing is copied and false is
		/// returned; with 300 stored bytes and Size 100, the call returns false with Size set to
		/// 300, and a retry with that size succeeds.
		/// </summary>
		public bool Save(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Size < (FData != null ? FData.Length : 0))
			{
				Size = FData != null ? FData.Length : 0;
				return false;
			}
			else
			{
				Size = FData != null ? FData.Length : 0;
				SBUtils.__Global.Move(FData as System.Array, 0, Buffer as System.Array, StartIndex, Size);
				return true;
			}
		}

		/// <summary>
		/// Uses the same size negotiation as Save, applied to FDataBasic.
		/// </summary>
		public bool SaveBasic(ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Size < (FDataBasic != null ? FDataBasic.Length : 0))
			{
				Size = FDataBasic != null ? FDataBasic.Length : 0;
				return false;
			}
			else
			{
				Size = FDataBasic != null ? FDataBasic.Length : 0;
				SBUtils.__Global.Move(FDataBasic as System.Array, 0, Buffer as System.Array, StartIndex, Size);
				return true;
			}
		}

		/// <summary>
		/// Compares the stored raw encodings: true only when the FData lengths match and every byte
		/// matches, so two responses with equal content but different encodings compare unequal.
		/// </summary>
		public bool EqualsTo(TElOCSPResponse OtherResponse)
		{
			return ((FData != null ? FData.Length : 0) == (OtherResponse.FData != null ? OtherResponse.FData.Length : 0)) && SBUtils.__Global.CompareMem(FData, 0, OtherResponse.FData, 0, FData != null ? FData.Length : 0);
		}
		
		/// <summary>
		/// Returns the index of the first single response whose CertMatches succeeds, or -1 when
		/// none match, the list is empty, or an exception occurs during the scan.
		/// </summary>
		public int FindResponse(SBX509.TElX509Certificate Cert, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer)
		{
			TElOCSPResponse Self = this;
			int i;
			int result = -1;
			try
			{
				int Last = Self.ResponseCount - 1;
				i = 0;
				if (i <= Last)
				{
					// Last is raised to the count so the do-while stops after covering indices 0
					// through count-1.
					Last++;
					do
					{
						if (Self[i].CertMatches(Cert, Issuer))
						{
							result = i;
							break;
						}
						i++;
					}
					while (i != Last);
				}
			}
			catch
			{
			}
			
			return result;
		}
		
		/// <summary>
		/// Signer version of the search above: it uses SignerMatches and returns the same -1 when
		/// nothing matches or an error occurs.
		/// </summary>
		public int FindResponse(SBPKCS7.TElPKCS7Issuer Signer, [System.Runtime.InteropServices.DefaultParameterValue(null)] SBX509.TElX509Certificate Issuer)
		{
			TElOCSPResponse Self = this;
			int i;
			int result = -1;
			try
			{
				int Last = Self.ResponseCount - 1;
				i = 0;
				if (i <= Last)
				{
					Last++;
					do
					{
						if (Self[i].SignerMatches(Signer, Issuer))
						{
							result = i;
							break;
						}
						i++;
					}
					while (i != Last);
				}
			}
			catch
			{
			}
			
			return result;
		}
		
		/// <summary>
		/// Scans the embedded certificates for the first one that IsSignerCertificate accepts. If
		/// none matches and a handler is set, it builds a lookup from the responder ID and lets the
		/// handler supply a certificate; otherwise it returns null.
		/// </summary>
		public SBX509.TElX509Certificate GetSignerCertificate()
		{
			TElOCSPResponse Self = this;
			SBX509.TElX509Certificate Cert;
			int i;
			SBCustomCertStorage.TElCertificateLookup Lookup;
			SBX509.TElX509Certificate result = null;
			int Last = FCertificates.Count - 1;
			i = 0;
			if (i <= Last)
			{
				Last++;
				do
				{
					Cert = FCertificates[i];
					if (Self.IsSignerCertificate(Cert))
					{
						result = Cert;
						break;
					}
					i++;
				}
				while (i != Last);
			}
			
			if ((result == null) && (FOnCertificateNeeded != null))
			{
				Lookup = new SBCustomCertStorage.TElCertificateLookup(null);
				try
				{
					Lookup.Criteria = 0;
					Lookup.Options = 2;
					// Criteria is built additively: the key-hash criterion is added when a key
					// hash is present and the subject-name criterion when the name has entries, so
					// both can be set at once.
					if ((FResponderID.FSHA1KeyHash != null ? FResponderID.FSHA1KeyHash.Length : 0) > 0)
					{
						Lookup.Criteria = Lookup.Criteria | 2048;
						Lookup.PublicKeyHash = FResponderID.FSHA1KeyHash;
						Lookup.PublicKeyHashAlgorithm = 28929;
					}
					
					if (FResponderID.Name.Count > 0)
					{
						Lookup.Criteria = Lookup.Criteria | 2;
						Lookup.SubjectRDN.Assign(FResponderID.Name);
					}
					
					// result is passed by ref, so whatever the handler assigns becomes the return
					// value; the lookup is freed afterwards in finally.
					FOnCertificateNeeded(this, Lookup, ref result);
				}
				finally
				{
					object Obj = Lookup;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Lookup = Obj as SBCustomCertStorage.TElCertificateLookup;
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// With a 20-byte responder key hash, the certificate's public key blob is hashed with
		/// SHA-1 and compared with it; otherwise the responder name is compared with the
		/// certificate's subject. A key hash of any other length falls through to the name
		/// comparison.
		/// </summary>
		public bool IsSignerCertificate(SBX509.TElX509Certificate Certificate)
		{
			int PubKeyLen;
			byte[] PubKeyBlob = null;
			SBUtils.TMessageDigest160 SHA1;
			byte[] Hash;
			bool result = false;
			if ((FResponderID.FSHA1KeyHash != null ? FResponderID.FSHA1KeyHash.Length : 0) == 20)
			{
				PubKeyLen = 0;
				Certificate.GetPublicKeyBlob(ref PubKeyBlob, ref PubKeyLen);
				SBUtils.__Global.SetLength(ref PubKeyBlob, PubKeyLen);
				Certificate.GetPublicKeyBlob(ref PubKeyBlob, ref PubKeyLen);
				SBUtils.__Global.SetLength(ref PubKeyBlob, PubKeyLen);
				SHA1 = SBSHA.__Global.HashSHA1(PubKeyBlob, (uint)PubKeyLen);
				Hash = FResponderID.FSHA1KeyHash;
				if (SBUtils.__Global.CompareMem(SBUtils.__Global.DigestToByteArray160(SHA1), 0, Hash, 0, Hash != null ? Hash.Length : 0))
					result = true;
			}
			else if (SBRDN.__Global.CompareRDN(FResponderID.Name, Certificate.SubjectRDN))
				result = true;
			
			return result;
		}
		
		/// <summary>
		/// Validates without a caller-supplied certificate, so the signer must be embedded or
		/// supplied by OnCertificateNeeded.
		/// </summary>
		public SBPKICommon.TSBCMSSignatureValidity Validate()
		{
			TElOCSPResponse Self = this;
			return Self.Validate(null);
		}

		/// <summary>
		/// Picks the signer in this order: CACertificate if it matches the responder ID, then
		/// GetSignerCertificate. With no signer, the result is csvSignerNotFound. The signature is
		/// checked over FTBS, so Load must have run first.
		/// </summary>
		public SBPKICommon.TSBCMSSignatureValidity Validate(SBX509.TElX509Certificate CACertificate)
		{
			TElOCSPResponse Self = this;
			SBX509.TElX509Certificate SignerCert;
			SBPublicKeyCrypto.TElPublicKeyCryptoFactory PKFactory;
			SBPublicKeyCrypto.TElPublicKeyCrypto Crypto;
			SBPKICommon.TSBCMSSignatureValidity Validity = SBPKICommon.TSBCMSSignatureValidity.csvGeneralFailure;
			SignerCert = null;
			if (CACertificate != null && Self.IsSignerCertificate(CACertificate))
				SignerCert = CACertificate;
			
			if (SignerCert == null)
				SignerCert = Self.GetSignerCertificate();
			
			if (SignerCert != null)
			{
				PKFactory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null);
				object Obj;
				try
				{
					// CreateInstance chooses the implementation from the signature OID; a null
					// result leaves Validity at csvGeneralFailure.
					Crypto = PKFactory.CreateInstance(FSigAlgOID);
					if (Crypto != null)
					{
						try
						{
							Crypto.KeyMaterial = SignerCert.KeyMaterial;
							Crypto.InputIsHash = false;
							// With InputIsHash false, FTBS is passed as the whole message rather
							// than a precomputed digest, and it is hashed with the algorithm
							// derived from FSigAlg.
							Crypto.HashAlgorithm = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(FSigAlg);
							if (Crypto is SBPublicKeyCrypto.TElRSAPublicKeyCrypto)
								(Crypto as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
							
							// Each verification code is mapped to a validity value; any code not
							// listed leaves Validity at csvGeneralFailure.
							switch ((SBPublicKeyCrypto.TSBPublicKeyCryptoErrorCode)(uint)Crypto.VerifyDetached(FTBS, 0, FTBS != null ? FTBS.Length : 0, FSig, 0, FSig != null ? FSig.Length : 0))
							{
								case SBPublicKeyCrypto.TSBPublicKeyCryptoErrorCode.pkcSuccess:
									Validity = SBPKICommon.TSBCMSSignatureValidity.csvValid;
									break;
								case SBPublicKeyCrypto.TSBPublicKeyCryptoErrorCode.pkcInvalidSignature:
									Validity = SBPKICommon.TSBCMSSignatureValidity.csvInvalid;
									break;
								case SBPublicKeyCrypto.TSBPublicKeyCryptoErrorCode.pkcOperationNotPossible:
									Validity = SBPKICommon.TSBCMSSignatureValidity.csvSignerNotFound;
									break;
								case SBPublicKeyCrypto.TSBPublicKeyCryptoErrorCode.pkcInvalidParameter:
									Validity = SBPKICommon.TSBCMSSignatureValidity.csvGeneralFailure;
									break;
							}
						}
						finally
						{
							Obj = Crypto;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Crypto = Obj as SBPublicKeyCrypto.TElPublicKeyCrypto;
						}
					}
				}
				finally
				{
					Obj = PKFactory;
					SBUtils.__Global.FreeAndNil(ref Obj);
					PKFactory = Obj as SBPublicKeyCrypto.TElPublicKeyCryptoFactory;
				}
			}
			else
				Validity = SBPKICommon.TSBCMSSignatureValidity.csvSignerNotFound;
			
			return Validity;
		}

		public int SignatureAlgorithm
		{
			get
			{
				return FSignatureAlgorithm;
			}
		}
		public SBCustomCertStorage.TElMemoryCertStorage Certificates
		{
			get
			{
				return FCertificates;
			}
		}
		public TElOCSPResponderID ResponderID
		{
			get
			{
				return FResponderID;
			}
		}
		public System.DateTime ProducedAt
		{
			get
			{
				return FProducedAt;
			}
		}
		/// <summary>
		/// Indexing goes through GetResponse, which casts the stored list entry back to
		/// TElOCSPSingleResponse.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Responses")]
		public TElOCSPSingleResponse this[int Index]
		{
			get
			{
				TElOCSPResponse Self = this;
				return Self.GetResponse(Index);
			}
		}
		public int ResponseCount
		{
			get
			{
				TElOCSPResponse Self = this;
				return Self.GetResponseCount();
			}
		}
		public SBCMSUtils.TSBCMSCertificateNeededEvent OnCertificateNeeded
		{
			get
			{
				return FOnCertificateNeeded;
			}
			set
			{
				FOnCertificateNeeded = value;
			}
		}
	}

	#pragma warning restore 1591
}
