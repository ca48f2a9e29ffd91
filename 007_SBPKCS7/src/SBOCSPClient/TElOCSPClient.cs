/*
 * Builds OCSP requests for the certificates in CertStorage and parses and checks the replies to
 * them, with issuer certificates taken from IssuerCertStorage. CreateRequest assembles the DER
 * request from WriteRequestList, WriteRequestorName and WriteExtensions, and when IncludeSignature
 * is set it signs the request through DoSignRequest and CalculateSignature. ProcessReply decodes
 * the reply, resets the per-certificate result arrays, and pulls out the signed response data, the
 * signature and any embedded certificates. It then calls ParseResponseData to fill those arrays
 * and find the signer, and ValidateResponseSignature to check the signature. The results are
 * indexed by position in CertStorage and read back through the bounds-checked Get* accessors.
 */
using System;

namespace SBOCSPClient
{
#pragma warning disable 1591
	/// <summary>
	/// <para>A base class for OCSP client.</para>
	/// </summary>
	public abstract class TElOCSPClient : SBOCSPCommon.TElOCSPClass
	{
		/// <summary>
		/// Certificates whose status is requested. The position of each certificate here is the
		/// index used by every per-certificate array below and by the Get* accessors. Dispose
		/// doesn't free this storage.
		/// </summary>
		protected internal SBCustomCertStorage.TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Issuer certificates. WriteRequestList looks up each checked certificate's issuer here by
		/// subject name so it can hash the issuer's public key. ParseResponseData falls back to
		/// this storage when it searches for the reply signer. Dispose doesn't free this storage.
		/// </summary>
		protected internal SBCustomCertStorage.TElCustomCertStorage FIssuerCertStorage;
		/// <summary>
		/// Created in the constructor and freed in Dispose. ProcessReply clears it at the start of
		/// each call and refills it with the certificates embedded in the reply, but only after the
		/// response data parses.
		/// </summary>
		protected internal SBCustomCertStorage.TElCustomCertStorage FReplyCertificates;
		protected internal DateTime FReplyProducedAt;
		/// <summary>
		/// FThisUpdate through FCertStatus hold the per-certificate results. ProcessReply
		/// reallocates them with one slot per CertStorage entry, and ParseResponseData fills them.
		/// </summary>
		protected internal DateTime[] FThisUpdate;
		protected internal DateTime[] FNextUpdate;
		protected internal DateTime[] FRevocationTime;
		protected internal int[] FRevocationReason;
		/// <summary>
		/// Holds 0 when a reply's status element has tag 0x80 and 1 for tags 0x81/0xA1, the branch
		/// that carries revocation data. Holds 2 for tags 0x82/0xA2 and for any requested
		/// certificate the reply never mentions.
		/// </summary>
		protected internal short[] FCertStatus;
		/// <summary>
		/// When this is non-empty, WriteExtensions adds it as an extension and CreateRequest
		/// reserves the extensions slot for it.
		/// </summary>
		protected internal byte[] FNonce;
		/// <summary>
		/// Nonce extension value from the last reply, or empty when the reply has none. Nothing in
		/// this class compares it with FNonce.
		/// </summary>
		protected internal byte[] FReplyNonce;
		protected internal SBRDN.TElRelativeDistinguishedName FServerName;
		/// <summary>
		/// Set when the reply identifies its responder by key hash. It is emptied when the
		/// responder is identified by name.
		/// </summary>
		protected internal byte[] FServerCertKeyHash;
		protected internal string FURL;
		protected internal int FNesting;
		protected internal int FParseState;
		protected internal int FParseState2;
		protected internal int FParseCert;
		/// <summary>
		/// First content byte of the reply's status element. It is reset to 2 before each parse.
		/// </summary>
		protected internal short FRespStatus;
		protected internal SBASN1.TElASN1Parser FASN1Parser;
		protected internal bool FIncludeSignature;
		/// <summary>
		/// Parsed view of the whole reply, loaded by ProcessReply. It is created in the constructor
		/// and freed in Dispose.
		/// </summary>
		protected internal TElOCSPResponse FResponse;
		/// <summary>
		/// Bit flags. Value 1 makes CreateRequest emit an explicit version 0. Value 2 makes
		/// WriteExtensions add the response-type extension and makes CreateRequest reserve its
		/// slot.
		/// </summary>
		protected internal int FOptions;
		/// <summary>
		/// 32767, the constructor default, makes GetSigningAlgorithm choose the algorithm from the
		/// key type. Any other value is used as given.
		/// </summary>
		protected internal int FSignatureAlgorithm;

		public abstract bool SupportsLocation(string URI);
		
		/// <summary>
		/// Parses the DER tbsResponseData that ProcessReply re-encoded, filling FReplyProducedAt,
		/// the responder identity, the per-certificate arrays and FReplyNonce. SignCert is set to
		/// the first certificate in Certificates, or else in IssuerCertStorage, that matches the
		/// responder; it is left unchanged when none matches. Precondition: the per-certificate
		/// arrays already have CertStorage.Count slots, as ProcessReply allocates them. Returns
		/// false on any structural mismatch, and values written before that point are kept.
		/// </summary>
		protected bool ParseResponseData(byte[] Data, SBCustomCertStorage.TElCustomCertStorage Certificates, ref SBX509.TElX509Certificate SignCert)
		{
			byte[] extnID = null;
			byte[] extnValue = null;
			
			// LoadFromBuffer places the decoded element under a container, so the response data is
			// field 0 of tag. A decoding exception is treated the same as a false return.
			SBASN1Tree.TElASN1ConstrainedTag tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!tag.LoadFromBuffer(Data))
				{
					return false;
				}
			}
			catch 
			{
				return false;
			}
			if (tag.Count == 0)
			{
				return false;
			}
			
			var responseData = (tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			if (responseData.Count < 1)
			{
				return false;
			}
			int f = 0;
			
			// Optional explicit [0] version. When present it must hold exactly one INTEGER equal
			// to 0, otherwise the parse fails; f then moves past it so later fields are read by
			// position.
			if (responseData.GetField(f).CheckType((byte) (0xa0),true))
			{
				var versionTag = (responseData.GetField(f) as SBASN1Tree.TElASN1ConstrainedTag);
				
				if (!((versionTag.Count == 1) && ((versionTag.GetField(0)).CheckType((byte) 2,false)) && 
					SBASN1Tree.__Global.ASN1ReadInteger((versionTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag)) == 0))
					return false;
				f++;
			}
			if (responseData.Count <= f)
			{
				return false;
			}
			
			// The responder ID is an explicit wrapper whose single child is either a constructed
			// name or a primitive key hash. The branch is chosen by the child's IsConstrained
			// flag, not by the wrapper's tag.
			var responderID = (responseData.GetField(f) as SBASN1Tree.TElASN1ConstrainedTag);
			if (responderID.Count < 1)
			{
				return false;
			}
			SBASN1Tree.TElASN1CustomTag responderTag = responderID.GetField(0);
			if (responderTag.IsConstrained)
			{
				// Clears any key hash left from an earlier reply, so only one form of responder
				// identity is reported.
				this.FServerCertKeyHash = SBUtils.__Global.EmptyBuffer;
				var nameTag = (responderTag as SBASN1Tree.TElASN1ConstrainedTag);
				if ((nameTag == null) || (!nameTag.IsConstrained))
				{
					return false;
				}
				this.FServerName.LoadFromTag(nameTag, false);
				// Looks for a subject equal to the responder name, first among the reply's own
				// certificates and then in IssuerCertStorage; the first hit wins.
				SBCustomCertStorage.TElCertificateLookup lu = new SBCustomCertStorage.TElCertificateLookup(null);
				lu.SubjectRDN.Assign(this.FServerName);
				lu.Criteria = 2;
				lu.Options = 3;
				int i = Certificates.FindFirst(lu);
				if (i != -1)
				{
					SignCert = Certificates[i];
				}
				else
				{
					i = this.IssuerCertStorage.FindFirst(lu);
					if (i != -1)
					{
						SignCert = this.IssuerCertStorage[i];
					}
				}
			}
			else
			{
				
				// In the primitive case the child's content is the responder key hash. It is
				// copied so it outlives the tag tree.
				var keyHashTag = (responderTag as SBASN1Tree.TElASN1SimpleTag);
				
				this.FServerCertKeyHash = SBUtils.__Global.CloneBuffer(keyHashTag.Content);
				SBCustomCertStorage.TElCertificateLookup lu = new SBCustomCertStorage.TElCertificateLookup(null);
				try
				{
					// Looks up by public key hash, with the hash algorithm constant passed as
					// given. The reply's certificates are searched before IssuerCertStorage.
					lu.PublicKeyHash = this.FServerCertKeyHash;
					lu.PublicKeyHashAlgorithm = 28929;
					lu.Criteria = 2048;
					lu.Options = 3;
					int i = Certificates.FindFirst(lu);
					if (i != -1)
					{
						SignCert = Certificates[i];
					}
					else
					{
						i = this.IssuerCertStorage.FindFirst(lu);
						if (i != -1)
						{
							SignCert = this.IssuerCertStorage[i];
						}
					}
				}
				finally
				{
					// Runs in finally, so the lookup object is freed even if a FindFirst call
					// throws.
					object tempObj = lu;
					SBUtils.__Global.FreeAndNil(ref tempObj);
					lu = tempObj as SBCustomCertStorage.TElCertificateLookup;
				}
			}
			f++;
			
			// producedAt must come right after the responder ID and must be a GeneralizedTime (tag
			// 0x18).
			if (((responseData.Count <= f)) || (!(responseData.GetField(f)).CheckType((byte) 0x18,false)))
			{
				return false;
			}
			SBASN1Tree.TElASN1SimpleTag simpleTag = (responseData.GetField(f) as SBASN1Tree.TElASN1SimpleTag);
			this.FReplyProducedAt = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(simpleTag.Content));
			f++;
			
			// The SEQUENCE of single responses comes next; if it is missing, the parse fails.
			if (((responseData.Count <= f)) || (!(responseData.GetField(f)).CheckType((byte) 0x30,true)))
			{
				return false;
			}
			
			var responses = (responseData.GetField(f) as SBASN1Tree.TElASN1ConstrainedTag);
			
			{
				// Every requested certificate starts at status 2, so any certificate the reply
				// never mentions reads back as 2. A null FCertStorage gives vLen -1, and the loop
				// doesn't run.
				int vLen = (FCertStorage != null ? FCertStorage.Count : 0) - 1;
				int l = 0;
				while(l <= vLen) {
					this.FCertStatus[l] = 2;
					l++;
				}
			}
			{
				int vLen = responses.Count - 1;
				int k = 0;
				while(k <= vLen) {
					// Each single response needs at least certID, certStatus and thisUpdate.
					// certID needs four fields: hash algorithm, issuer name hash, issuer key hash
					// and serial number.
					var singleResponse = (responses.GetField(k) as SBASN1Tree.TElASN1ConstrainedTag);
					if ((singleResponse == null) || (!singleResponse.IsConstrained))
					{
						return false;
					}
					if (singleResponse.Count < 3)
					{
						return false;
					}
					var certID = (singleResponse.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
					if (((certID == null) || (!certID.IsConstrained)) || (certID.Count < 4))
					{
						return false;
					}
					var hashAlgorithm = (certID.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
					if (((hashAlgorithm == null) || (!hashAlgorithm.IsConstrained)) || (hashAlgorithm.Count < 1))
					{
						return false;
					}
					simpleTag = (hashAlgorithm.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
					
					// The hash OID named in the response is reused to hash each candidate's issuer
					// name, so a match is found whichever hash the responder used.
					byte[] hashAlg = simpleTag.Content;
					int j = -1;
					{
						// Only the serial number and the issuer name hash are compared. The first
						// matching CertStorage index is taken, so a duplicate of that certificate
						// later in the storage keeps status 2.
						int certCount = (FCertStorage != null ? FCertStorage.Count : 0) - 1;
						int i = 0;
						while(i <= certCount) {
							simpleTag = (certID.GetField(3) as SBASN1Tree.TElASN1SimpleTag);
							if (SBX509.__Global.SerialNumberCorresponds(FCertStorage[i], simpleTag.Content))
							{
								simpleTag = (certID.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
								if (SBUtils.__Global.CompareMem(simpleTag.Content, __Global.issuerNameHash(FCertStorage[i], hashAlg)))
								{
									j = i;
									break;
								}
							}
							i++;
						}
					}
					// A single response that matches no requested certificate is skipped without
					// error.
					if (j != -1)
					{
						// Clears the values left from the previous reply before this response is
						// applied; DateTime(0) means the value is absent.
						this.FThisUpdate[j] = new DateTime(0);
						this.FNextUpdate[j] = new DateTime(0);
						this.FRevocationTime[j] = new DateTime(0);
						this.FRevocationReason[j] = 0;
						
						// This is the default before the switch, so a status tag outside the cases
						// below leaves the status at 0.
						this.FCertStatus[j] = 0; 
						
						SBASN1Tree.TElASN1CustomTag statusTag = singleResponse.GetField(1);
						switch(statusTag.TagId) {
							case 0x80: {
								FCertStatus[j] = 0;
								break;
							}
							// The revoked branch is accepted with either a constructed or a
							// primitive tag, but revocation details are read only from the
							// constructed form.
							case 0xA1: 
							case 0x81: {
								FCertStatus[j] = 1;
								if (statusTag.IsConstrained)
								{
									var revokedInfo = (statusTag as SBASN1Tree.TElASN1ConstrainedTag);
									// The first child is taken as the revocation time only if it
									// is a GeneralizedTime. Otherwise the time stays at
									// DateTime(0).
									simpleTag = (revokedInfo.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
									if ((simpleTag != null) && (simpleTag.TagId == 0x18))
									{
										this.FRevocationTime[j] = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(simpleTag.Content));
									}
									// Optional reason: an explicit [0] holding exactly one
									// ENUMERATED, which EnumToReasonFlag converts. Without it the
									// reason stays 0.
									if (revokedInfo.Count >= 2)
									if ((((revokedInfo.GetField(1)).CheckType((byte) 0xa0,true)) && 
										(((revokedInfo.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).Count == 1)) && 
										((revokedInfo.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0)).CheckType((byte) 10,false)))
									{
										simpleTag = ((revokedInfo.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag);
										if ((simpleTag != null) && (simpleTag.Content != null && simpleTag.Content.Length > 0))
											this.FRevocationReason[j] = SBOCSPCommon.__Global.EnumToReasonFlag(SBASN1Tree.__Global.ASN1ReadInteger(simpleTag));
									}
								}
								break;
							}
							// Tags 0x82/0xA2 give status 2, the same value an unmentioned
							// certificate gets.
							case 0xA2: 
							case 0x82: {
								this.FCertStatus[j] = 2; 
								break;
							}
						}
						
						// thisUpdate is mandatory and must be a GeneralizedTime. If it isn't, the
						// whole parse fails, even though earlier responses have already been
						// written into the arrays.
						simpleTag = (singleResponse.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
						if ((simpleTag == null) || (simpleTag.TagId != 0x18))
						{
							return false;
						}
						this.FThisUpdate[j] = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(simpleTag.Content));
						
						// Optional nextUpdate inside an explicit [0] holding one GeneralizedTime.
						// Any other shape is ignored, and the value stays DateTime(0).
						if (singleResponse.Count > 3)
						{
							statusTag = singleResponse.GetField(3);
							if ((statusTag.CheckType((byte) 0xa0,true)) && 
								((statusTag as SBASN1Tree.TElASN1ConstrainedTag).Count == 1))
							{
								statusTag = (statusTag as SBASN1Tree.TElASN1ConstrainedTag).GetField(0);
								if (statusTag.CheckType((byte)0x18,false))
								{
									simpleTag = (statusTag as SBASN1Tree.TElASN1SimpleTag);
									this.FNextUpdate[j] = SBUtils.__Global.GeneralizedTimeToDateTime(SBUtils.__Global.StringOfBytes(simpleTag.Content));
								}
							}
						}
					}
					k++;
				}
			}
			f++;
			
			// Optional response extensions, in an explicit [1] that must hold exactly one
			// SEQUENCE; any other content fails the parse.
			if (((responseData.Count > f)) && 
				((responseData.GetField(f)).CheckType((byte) 0xa1,true)))
			{
				var extensionsTag = (responseData.GetField(f) as SBASN1Tree.TElASN1ConstrainedTag);
				if ((extensionsTag.Count != 1) || (!(extensionsTag.GetField(0)).CheckType((byte) 0x30,true)))
				{
					return false;
				}
				
				extensionsTag = (extensionsTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				
				{
					int extCount = extensionsTag.Count - 1;
					int i = 0;
					while(i <= extCount) {
						// Entries that aren't a SEQUENCE are skipped. Inside an entry the fields
						// are read by position: the OID, then an optional BOOLEAN critical flag
						// that is stepped over, then the OCTET STRING value.
						if ((extensionsTag.GetField(i)).CheckType((byte) 0x30,true))
						{
							var extension = (extensionsTag.GetField(i) as SBASN1Tree.TElASN1ConstrainedTag);
							
							int l = 0;
							if ((extension.Count > l) && 
								((extension.GetField(l)).CheckType((byte) 6,false)))
							{
								extnID = ((extension.GetField(l) as SBASN1Tree.TElASN1SimpleTag)).Content;
								l++;
							}
							
							if ((extension.Count > l) && 
								((extension.GetField(l)).CheckType((byte) 1,false))) 
							{
								l++;
							}
							
							if ((extension.Count > l) && 
								((extension.GetField(l)).CheckType((byte) 4,false))) 
							{
								extnValue = ((extension.GetField(l) as SBASN1Tree.TElASN1SimpleTag)).Content;
							}
							
							// Only the nonce extension is kept; its OCTET STRING content is copied
							// as is into FReplyNonce.
							if (SBUtils.__Global.CompareContent(extnID, SBOCSPCommon.__Global.SB_OCSP_OID_NONCE))
							{
								this.FReplyNonce = SBUtils.__Global.CloneBuffer(extnValue);
							}
						}
						i++;
					}
				}
			}
			return true;
		}
		
		
		/// <summary>
		/// Verifies SignatureBody over ReplyBuf, the re-encoded tbsResponseData, using
		/// SignCertificate's public key. If no signer was found, the OnCertificateNeeded handler
		/// gets one chance to supply one; if it is still null, the result is false. Returns true
		/// only for pkvrSuccess. An unsupported algorithm OID, unreadable PSS or DSA parameters, or
		/// a failed DSA key import all give false.
		/// </summary>
		protected bool ValidateResponseSignature(byte[] ReplyBuf, byte[] SignatureAlg, byte[] SignatureParam, byte[] SignatureBody, SBX509.TElX509Certificate SignCertificate)
		{
			bool result = false;
			if ((SignCertificate == null) && (this.FOnCertificateNeeded != null))
				this.FOnCertificateNeeded(this, ref SignCertificate);
			if (SignCertificate == null)
				return result;
			int nHash = 0, nSaltSize = 0, nMGF = 0, nMGFHash = 0, nTrailer = 0;
			SBPublicKeyCrypto.TElPublicKeyCryptoFactory factory;
			SBPublicKeyCrypto.TElPublicKeyCrypto key;
			SBASN1Tree.TElASN1ConstrainedTag tag;
			int s;
			byte[] buf = null;
			int algo;
			
			// The factory is needed only to create the crypto object and is freed right after. A
			// null result means the factory has no class for the OID.
			factory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				key = factory.CreateInstance(SignatureAlg);
			}
			finally
			{
				object tempObj = factory;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				factory = tempObj as SBPublicKeyCrypto.TElPublicKeyCryptoFactory;
			}
			
			if (key == null)
					return result;
			try
			{
				key.InputIsHash = false;
				// The hash comes from the signature OID. When that lookup returns 32767, the hash
				// is derived from the algorithm number instead.
				key.HashAlgorithm = SBUtils.__Global.GetHashAlgorithmByOID(SignatureAlg);
				algo = SBUtils.__Global.GetAlgorithmByOID(SignatureAlg, false);
				if (key.HashAlgorithm == 32767)
					key.HashAlgorithm = SBUtils.__Global.GetHashAlgorithmBySigAlgorithm(algo);
				algo = SBUtils.__Global.GetAlgorithmByOID(SignatureAlg, false);
				// Each known crypto class receives the certificate's key material through its own
				// typed property. The as-cast gives null if the certificate holds a different key
				// type.
				if (key is SBPublicKeyCrypto.TElRSAPublicKeyCrypto)
				{
					(key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial = (SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial);
					(key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
					// 11 is the value GetSigningAlgorithm returns for rsaPSS keys. In that case
					// salt size, hash, trailer and MGF are read from SignatureParam, and
					// unreadable parameters fail the verification.
					if (algo == 11)
					{
						if (!SBPublicKeyCrypto.TElRSAKeyMaterial.MetaClass.Instance.ReadPSSParams(
							SignatureParam, 0, (SignatureParam != null ? SignatureParam.Length : 0),
							 ref nHash, ref nSaltSize, ref nMGF, ref nMGFHash, ref nTrailer))
							return result;
						((key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial as 
						  SBPublicKeyCrypto.TElRSAKeyMaterial).SaltSize = nSaltSize;
						((key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial as 
						  SBPublicKeyCrypto.TElRSAKeyMaterial).HashAlgorithm = nHash;
						((key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial as 
						  SBPublicKeyCrypto.TElRSAKeyMaterial).TrailerField = nTrailer;
						((key as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial as 
						  SBPublicKeyCrypto.TElRSAKeyMaterial).MGFAlgorithm = nMGFHash;
					}
				}
				else if (key is SBPublicKeyCrypto.TElDSAPublicKeyCrypto)
				{
					(key as SBPublicKeyCrypto.TElDSAPublicKeyCrypto).KeyMaterial = 
						(SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial);
					// For DSA, SignatureParam must decode to a SEQUENCE of exactly three INTEGERs,
					// which are taken in order as P, Q and G.
					tag = new SBASN1Tree.TElASN1ConstrainedTag();
					try
					{
						if (!(tag.LoadFromBuffer(SignatureParam) &&
							(tag.GetField(0).CheckType((byte) 0x30,true)) &&
							(((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).Count == 3) && 
							((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0).CheckType((byte) 2,false))) &&
							((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1).CheckType((byte) 2,false)) &&
							((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(2).CheckType((byte) 2,false))))
						{
							return result;
						}

						byte[] pm = SBOCSPCommon.__Global.ReadAsnInteger(((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content);
						byte[] qm = SBOCSPCommon.__Global.ReadAsnInteger(((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content);
						byte[] gm = SBOCSPCommon.__Global.ReadAsnInteger(((tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).GetField(2) as SBASN1Tree.TElASN1SimpleTag).Content);
						// s starts at 0, so the first SavePublic reports the needed length, the
						// buffer is resized and the second call writes the key. The output must
						// decode to an INTEGER, which is used as Y.
						s = 0;
						SignCertificate.KeyMaterial.SavePublic(ref buf, 0, ref s);
						SBUtils.__Global.SetLength(ref buf, s);
						SignCertificate.KeyMaterial.SavePublic(ref buf, 0, ref s);


						tag.Clear();
						if (!tag.LoadFromBuffer(buf) || !(tag.GetField(0).CheckType((byte) 0x02,false)))
						{
							return result;
						}
						byte[] ym = SBOCSPCommon.__Global.ReadAsnInteger(((tag.GetField(0) as SBASN1Tree.TElASN1SimpleTag).Content));
						// An exception while importing P, Q, G and Y is turned into a false
						// result.
						try{
							(((key as SBPublicKeyCrypto.TElDSAPublicKeyCrypto).KeyMaterial) as SBPublicKeyCrypto.TElDSAKeyMaterial).ImportPublicKey(pm, 0, (pm != null ? pm.Length : 0), qm, 0, (qm != null ? qm.Length : 0), gm, 0, (gm != null ? gm.Length : 0), ym, 0, (ym != null ? ym.Length : 0));
						}
						catch
						{
							return result;
						}
					}
					finally
					{
						object tempObj = tag;
						SBUtils.__Global.FreeAndNil(ref tempObj);
						tag = tempObj as SBASN1Tree.TElASN1ConstrainedTag;
					}
				}
				else if (key is SBPublicKeyCrypto.TElDHPublicKeyCrypto)
					(key as SBPublicKeyCrypto.TElDHPublicKeyCrypto).KeyMaterial = (SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElDHKeyMaterial);
				else if (key is SBPublicKeyCrypto.TElECDSAPublicKeyCrypto)
					(key as SBPublicKeyCrypto.TElECDSAPublicKeyCrypto).KeyMaterial = (SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial);
				else if (key is SBPublicKeyCrypto.TElSRPPublicKeyCrypto)
					(key as SBPublicKeyCrypto.TElSRPPublicKeyCrypto).KeyMaterial = (SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElSRPKeyMaterial);
				else if (key is SBPublicKeyCrypto.TElElGamalPublicKeyCrypto)
					(key as SBPublicKeyCrypto.TElElGamalPublicKeyCrypto).KeyMaterial = (SignCertificate.KeyMaterial as SBPublicKeyCrypto.TElElGamalKeyMaterial);
				else
					key.KeyMaterial = SignCertificate.KeyMaterial;
				
				// ReplyBuf is passed whole with InputIsHash set to false, so the crypto object
				// hashes it with the hash chosen above.
				result = key.VerifyDetached(ReplyBuf, 0, (ReplyBuf != null ? ReplyBuf.Length : 0), SignatureBody, 0, (SignatureBody != null ? SignatureBody.Length : 0)) == 
					SBPublicKeyCrypto.TSBPublicKeyVerificationResult.pkvrSuccess;
			}
			finally
			{
				
				object tempObj = key;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				key = tempObj as SBPublicKeyCrypto.TElPublicKeyCrypto;
			}
			return result;
		}

		/// <summary>
		/// Encodes one Request per CertStorage entry, in storage order, and writes the SEQUENCE of
		/// them to List. The issuer is the first IssuerCertStorage certificate whose subject equals
		/// the checked certificate's issuer name. If any certificate has no issuer there, returns
		/// 0x13702 and leaves List untouched; otherwise returns 0. FCertStorage and
		/// FIssuerCertStorage must be non-null, which CreateRequest checks first.
		/// </summary>
		protected int WriteRequestList(ref byte[] List)
		{
			int result = 0;
			byte[][] requests = new byte[0][];
			SBUtils.__Global.SetLength(ref requests, FCertStorage.Count);
			
			byte[][] fields = new byte[0][];
			
			byte[] temp = new byte[0];
			
			int index;
			SBX509.TElX509Certificate cert;
			SBCustomCertStorage.TElCertificateLookup lkup = new SBCustomCertStorage.TElCertificateLookup(null);
			lkup.Criteria = 2;
			lkup.Options = 3;
			{
				int vLen = FCertStorage.Count - 1;
				int k = 0;
				while(k <= vLen) {
					// issuerNameHash is called with the same OID that goes into the hash algorithm
					// field, so the two always agree.
					byte[] hashAlg = (byte[])SBConstants.__Global.SB_OID_SHA1;
					SBUtils.__Global.SetLength(ref fields, 4);
					fields[0] = __Global.WriteHashAlgorithm(hashAlg);
					fields[1] = SBASN1.__Global.WriteOctetString(__Global.issuerNameHash(FCertStorage[k], hashAlg));
					lkup.SubjectRDN.Assign(FCertStorage[k].IssuerRDN);
					index = FIssuerCertStorage.FindFirst(lkup);
					if (index == -1)
					{
						result = 0x13702;
						return result;
					}
					cert = FIssuerCertStorage[index];
					fields[2] = SBASN1.__Global.WriteOctetString(__Global.publicKeyHash(cert));
					if ((FCertStorage[k].SerialNumber != null ? FCertStorage[k].SerialNumber.Length : 0) > 0)
						fields[3] = FCertStorage[k].WriteSerialNumber();
					// Once the CertID is encoded, fields is shrunk to one element and reused to
					// wrap it in the outer Request SEQUENCE. It is grown back to four for the next
					// certificate.
					temp = SBASN1.__Global.WriteSequence(fields);
					SBUtils.__Global.SetLength(ref fields, 1);
					fields[0] = temp;
					requests[k] = SBASN1.__Global.WriteSequence(fields);
					k++;
				}
			}
			List = SBASN1.__Global.WriteSequence(requests);
			return result;
		}
		
		
		/// <summary>
		/// Encodes FRequestorName, which comes from the base class, as a tag and serializes it with
		/// the size-then-fill pair of SaveToBuffer calls. The buffer is trimmed to the written
		/// length and wrapped in tag 0xA1, the requestor name slot of the request.
		/// </summary>
		protected byte[] WriteRequestorName()
		{
			
			SBASN1Tree.TElASN1SimpleTag t = new SBASN1Tree.TElASN1SimpleTag();
			this.FRequestorName.SaveToTag(t);
			
			int pos = 0;
			byte[] nm = new byte[0];
			SBUtils.__Global.SetLength(ref nm, pos);
			t.SaveToBuffer(ref nm, ref pos);
			SBUtils.__Global.SetLength(ref nm, pos);
			t.SaveToBuffer(ref nm, ref pos);
			
			if ((nm != null ? nm.Length : 0) != pos)
				SBUtils.__Global.SetLength(ref nm, pos);
			
			return SBASN1.__Global.WritePrimitive((byte)0xa1, nm);
		}


		/// <summary>
		/// Returns the encoded SEQUENCE of extensions, or EmptyBuffer when neither extension
		/// applies; CreateRequest then leaves the extensions slot unset. The nonce comes first when
		/// FNonce is non-empty, followed by the response-type extension when Options bit 2 is set.
		/// </summary>
		protected byte[] WriteExtensions()
		{
			byte[][] extensions = new byte[0][];
			byte[] temp;
			try			
			{
				SBUtils.__Global.SetLength(ref extensions, 0);

				if ((FNonce != null ? FNonce.Length : 0) > 0)
				{
					temp = __Global.WriteExtension((byte[])SBOCSPCommon.__Global.SB_OCSP_OID_NONCE, FNonce, 0x04);
					SBUtils.__Global.SetLength(ref extensions, 1);
					extensions[0] = temp;
				}
				
				if (0x00000002 == (2 & FOptions))
				{
					// The extension value is a SEQUENCE containing only the basic-response OID,
					// the one reply type ProcessReply accepts.
					byte[] ext = SBASN1.__Global.WritePrimitive(0x30, SBASN1.__Global.WriteOID((byte[])SBOCSPCommon.__Global.SB_OCSP_OID_BASIC_RESPONSE));
					temp = __Global.WriteExtension((byte[])SBOCSPCommon.__Global.SB_OCSP_OID_OCSP_RESPONSE, ext, 0);
					int count = (extensions != null ? extensions.Length : 0);
					SBUtils.__Global.SetLength(ref extensions, count + 1);
					extensions[count] = temp;
				}
					
				if ((extensions != null ? extensions.Length : 0) > 0)
					return SBASN1.__Global.WriteSequence(extensions);
				else
					return SBUtils.__Global.EmptyBuffer;
			}
			finally
			{
			}
		}
		
		
		/// <summary>
		/// Signs r with Cert's key, using the crypto class the factory creates for SigAlg, and
		/// returns the detached signature. Returns an empty buffer when the factory has no class
		/// for SigAlg. Key material is assigned per class as in ValidateResponseSignature, but
		/// without the PSS or DSA parameter handling.
		/// </summary>
		protected byte[] CalculateSignature(byte[] r, int SigAlg, SBX509.TElX509Certificate Cert)
		{
			SBPublicKeyCrypto.TElPublicKeyCrypto pubkey;
			SBPublicKeyCrypto.TElPublicKeyCryptoFactory factory;
			int s;
			byte[] result = new byte[0];
			SBUtils.__Global.SetLength(ref result, 0);
			factory = new SBPublicKeyCrypto.TElPublicKeyCryptoFactory((SBCryptoProv.TElCustomCryptoProvider)null);
			try
			{
				pubkey = factory.CreateInstance(SigAlg);
			}
			finally
			{
				object tempObj = factory;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				factory = tempObj as SBPublicKeyCrypto.TElPublicKeyCryptoFactory;
			}
			if (pubkey == null)
				return result;
			try
			{
				pubkey.InputIsHash = false;
				s = 0;
				if (pubkey is SBPublicKeyCrypto.TElRSAPublicKeyCrypto)
				{
					(pubkey as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial);
					(pubkey as SBPublicKeyCrypto.TElRSAPublicKeyCrypto).UseAlgorithmPrefix = true;
				}
				else if (pubkey is SBPublicKeyCrypto.TElDSAPublicKeyCrypto)
					(pubkey as SBPublicKeyCrypto.TElDSAPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial);
				else if (pubkey is SBPublicKeyCrypto.TElDHPublicKeyCrypto)
					(pubkey as SBPublicKeyCrypto.TElDHPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElDHKeyMaterial);
				else if (pubkey is SBPublicKeyCrypto.TElECDSAPublicKeyCrypto)
					(pubkey as SBPublicKeyCrypto.TElECDSAPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElECKeyMaterial);
				else if (pubkey is SBPublicKeyCrypto.TElSRPPublicKeyCrypto)
					(pubkey as SBPublicKeyCrypto.TElSRPPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElSRPKeyMaterial);
				else if (pubkey is SBPublicKeyCrypto.TElElGamalPublicKeyCrypto)
					(pubkey as SBPublicKeyCrypto.TElElGamalPublicKeyCrypto).KeyMaterial = (Cert.KeyMaterial as SBPublicKeyCrypto.TElElGamalKeyMaterial);
				else
					pubkey.KeyMaterial = Cert.KeyMaterial;
				// s starts at 0, so the first call reports the needed length. The second call
				// fills the resized buffer, and the last resize trims it to the bytes written.
				pubkey.SignDetached(r, 0, (r != null ? r.Length : 0), ref result, 0, ref s);
				SBUtils.__Global.SetLength(ref result, s);
				pubkey.SignDetached(r, 0, (r != null ? r.Length : 0), ref result, 0, ref s);
				SBUtils.__Global.SetLength(ref result, s);
			}
			finally
			{
				object tempObj = pubkey;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				pubkey = tempObj as SBPublicKeyCrypto.TElPublicKeyCrypto;
			}
			return result;
		}


		/// <summary>
		/// Builds the optional signature element over TBS: [0] containing a SEQUENCE of the
		/// AlgorithmIdentifier, the BIT STRING signature and an optional [0] SEQUENCE of
		/// certificates. The signer is the first SigningCertStorage entry with a private key; if
		/// there is none, EmptyBuffer is returned. With IncludeCertificates set, every
		/// SigningCertStorage certificate is embedded, not just the signer.
		/// </summary>
		protected byte[] DoSignRequest(byte[] TBS)
		{
			byte[] result = null;
			SBX509.TElX509Certificate Cert = null;
			byte[] certBuf = null;
			byte[][] dsaParams = null;
			int i;
			{
				int vLen = this.SigningCertStorage.Count - 1;
				i = 0;
				while(i <= vLen) {
					if (this.SigningCertStorage[i].PrivateKeyExists)
					{
						Cert = this.SigningCertStorage[i];
						break;
					}
					i++;
				}
			}
			if (Cert == null)
			{
				return SBUtils.__Global.EmptyBuffer;
			}
			
			SBASN1Tree.TElASN1ConstrainedTag request = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				request.TagId = 0xA0;
				var signatureTag = (request.GetField(request.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				signatureTag.TagId = 48;
				var algorithmTag = (signatureTag.GetField(signatureTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
				// Uses SignatureAlgorithm when it is set; otherwise the algorithm is chosen from
				// the key type.
				int signAlgo = GetSigningAlgorithm(Cert);
				byte[] algParam;
				// DSA keys write their P, Q and G as a SEQUENCE of INTEGERs into the algorithm
				// parameters. PSS writes its parameters from the RSA key material, and any other
				// algorithm gets empty parameters.
				if (Cert.KeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)
				{
					SBUtils.__Global.SetLength(ref dsaParams, 3);
					dsaParams[0] = SBASN1.__Global.WriteInteger(((Cert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).P), 0x02);
					dsaParams[1] = SBASN1.__Global.WriteInteger(((Cert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).Q), 0x02);
					dsaParams[2] = SBASN1.__Global.WriteInteger(((Cert.KeyMaterial as SBPublicKeyCrypto.TElDSAKeyMaterial).G), 0x02);
					algParam = SBASN1.__Global.WriteSequence(dsaParams);
				}
				else if (signAlgo == 11)
				{
					algParam = SBPublicKeyCrypto.TElRSAKeyMaterial.MetaClass.Instance.WritePSSParams(((Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).HashAlgorithm), 
					((Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).SaltSize), ((Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).MGFAlgorithm), 
					((Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).TrailerField));
				}
				else
					algParam = SBUtils.__Global.EmptyBuffer;
				SBPKCS7.__Global.SaveAlgorithmIdentifier(algorithmTag, SBUtils.__Global.GetOIDByAlgorithm(signAlgo), algParam, 0, true);
				byte[] signature = CalculateSignature(TBS, signAlgo, Cert);
				// The leading zero byte is the BIT STRING unused-bits count; for example,
				// signature AB CD becomes content 00 AB CD.
				signature = (byte[])((SBUtils.TBufferTypeConst)'\0' + signature);
				var signatureValue = (signatureTag.GetField(signatureTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
				signatureValue.TagId = 3;
				signatureValue.Content = signature;
				if (this.IncludeCertificates)
				{
					
					var certsTag = (signatureTag.GetField(signatureTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
					certsTag.TagId = 160;
					certsTag = (certsTag.GetField(certsTag.AddField(true)) as SBASN1Tree.TElASN1ConstrainedTag);
					certsTag.TagId = 48;
					{
						int vLen = this.SigningCertStorage.Count - 1;
						i = 0;
						while(i <= vLen) {
							Cert = this.SigningCertStorage[i];
							var certTag = (certsTag.GetField(certsTag.AddField(false)) as SBASN1Tree.TElASN1SimpleTag);
							// WriteHeader is turned off because Content already holds the
							// certificate's complete encoding from SaveToBuffer.
							certTag.WriteHeader = false;
							int len = 0;
							Cert.SaveToBuffer(ref certBuf, ref len);
							SBUtils.__Global.SetLength(ref certBuf, len);
							Cert.SaveToBuffer(ref certBuf, ref len);
							SBUtils.__Global.SetLength(ref certBuf, len);
							certTag.Content = SBUtils.__Global.CloneBuffer(certBuf);
							i++;
						}
					}
				}

				int size = 0;

				// Same size-then-fill pair: size starts at 0, the first call measures, and the
				// second writes into the resized buffer.
				request.SaveToBuffer(ref result, ref size);
				SBUtils.__Global.SetLength(ref result, size);
				request.SaveToBuffer(ref result, ref size);
				SBUtils.__Global.SetLength(ref result, size);
			}
			finally
			{
				object tempObj = request;
				SBUtils.__Global.FreeAndNil(ref tempObj);
				request = tempObj as SBASN1Tree.TElASN1ConstrainedTag;
			}
			return result;
		}

		
		/// <summary>
		/// Frees only the objects the constructor created: the reply certificates, the server name
		/// and the parsed response. CertStorage and IssuerCertStorage are left alone. FDisposed
		/// guards against repeated calls, and base.Dispose runs even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!this.FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tempObj = this.FReplyCertificates;
						SBUtils.__Global.FreeAndNil(ref tempObj);
						this.FReplyCertificates = tempObj as SBCustomCertStorage.TElCustomCertStorage;
						tempObj = this.FServerName;
						SBUtils.__Global.FreeAndNil(ref tempObj);
						this.FServerName = tempObj as SBRDN.TElRelativeDistinguishedName;
						tempObj = this.FResponse;
						SBUtils.__Global.FreeAndNil(ref tempObj);
						this.FResponse = tempObj as TElOCSPResponse;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		
		/// <summary>
		/// Creates the objects that Dispose frees. SignatureAlgorithm starts at 32767 so the key
		/// type decides the signing algorithm, and certificates are embedded in signed requests by
		/// default.
		/// </summary>
		public TElOCSPClient(SBUtils.TSBComponentBase Owner) : base(Owner)
		{
			FServerName = new SBRDN.TElRelativeDistinguishedName();
			FReplyCertificates = new SBCustomCertStorage.TElMemoryCertStorage(null);
			FIncludeSignature = false;
			FIncludeCertificates = true;
			FResponse = new TElOCSPResponse();
			FOptions = 0;
			FSignatureAlgorithm = 32767;
		}
		
		/// <summary>
		/// <para>Creates an OCSP request.</para>
		/// </summary>
		/// <param name="Request"><para>[out] A populated request storage.</para></param>
		/// <returns>
		/// <para>Zero on success, non-zero on failure.</para>
		/// </returns>
		public int CreateRequest(ref byte[] Request)
		{
			// Returns 0x13701 with an empty Request when there is nothing to check, no issuers, or
			// signing is requested without signing certificates. Otherwise builds tbsRequest from
			// up to three slots: version or requestor name, the request list, and the [2]
			// extensions. It then wraps that with the optional signature in the outer SEQUENCE. A
			// WriteRequestList error code is returned unchanged.
			byte[][] parts = new byte[0][];
			byte[] req = null;
			int nRequests;
			int errCode;
			byte[] extensions;
			if ((CertStorage == null || CertStorage.Count == 0) ||
				(IssuerCertStorage == null || IssuerCertStorage.Count == 0) || 
				(IncludeSignature && (SigningCertStorage == null || SigningCertStorage.Count == 0)))
			{
				Request = new byte[0];
				return 0x13701;
			}
			else
			{
				// nRequests counts slots here, not requests: two, plus one when an extension will
				// be written. With both a nonce and Options bit 2 set it is still 3, because both
				// go into the single extensions element.
				nRequests = 2;
				if (((this.FNonce != null ? this.FNonce.Length : 0) > 0) || ((2 & FOptions) == 2))
					nRequests++;
				SBUtils.__Global.SetLength(ref parts, nRequests);
				if ((1 & FOptions) == 1)
				{
					parts[0] = SBASN1.__Global.WriteExplicit(SBASN1.__Global.WriteInteger(0, (byte)0x02));
				}
				// A non-empty requestor name is written into slot 0 as tag 0xA1.
				if (!FRequestorName.IsEmpty)
				{
					parts[0] = WriteRequestorName();
				}
				errCode = WriteRequestList(ref req);
				if (errCode == 0)
					parts[1] = req;
				else
					return errCode;
				extensions = WriteExtensions();
				if ((extensions != null ? extensions.Length : 0) > 0)
					parts[2] = SBASN1.__Global.WritePrimitive(0xa2, extensions);
				req = SBASN1.__Global.WriteSequence(parts);
				// Outer request: slot 0 holds the tbsRequest, and slot 1 is added for the
				// signature when IncludeSignature is set and SigningCertStorage exists.
				nRequests = 1;
				if (IncludeSignature && (SigningCertStorage != null))
					nRequests++;
				SBUtils.__Global.SetLength(ref parts, nRequests);
				parts[0] = req;
				if (IncludeSignature && (SigningCertStorage != null))
				{
					// The signature covers the encoded tbsRequest exactly as it is placed in slot
					// 0.
					req = DoSignRequest(req);
					if ((req != null ? req.Length : 0) > 0)
						parts[1] = req;
				}
				Request = SBASN1.__Global.WriteSequence(parts);
			}
			return 0;
		}
		/// <summary>
		/// <para>Process the server response.</para>
		/// </summary>
		/// <param name="Reply">
		/// <para>Server reply bytes.</para>
		/// </param>
		/// <param name="ServerResult">
		/// <para>[out] Server response code.</para>
		/// </param>
		/// <returns>
		/// <para>Zero on success, non-zero on failure.</para>
		/// </returns>
		public int ProcessReply(byte[] Reply, ref short ServerResult)
		{
			// Decodes Base64 when it is detected, resets all per-reply state and reads
			// responseStatus. It then extracts the basic response, re-encodes its tbsResponseData
			// into respData, and collects the algorithm, parameters, signature bytes and
			// certificates. Returns 0 if the signature verifies, 0x13707 if not, and 0x13709 for a
			// malformed basic response. Earlier failures give 0x13703, or 0x13701 when CertStorage
			// is empty.
			byte[] respData = null, signAlg = null, signAlgParams = null, sig = null, certBuf = null;
			byte[] buf = null;
			int size = (Reply != null ? Reply.Length : 0);

			int fCount;
			int temp;
			SBASN1Tree.TElASN1ConstrainedTag tag;
			SBASN1Tree.TElASN1ConstrainedTag field;
			SBASN1Tree.TElASN1ConstrainedTag tbsTag;
			SBASN1Tree.TElASN1ConstrainedTag algTag;
			SBASN1Tree.TElASN1ConstrainedTag paramsTag;
			SBASN1Tree.TElASN1ConstrainedTag certsTag;
			SBASN1Tree.TElASN1ConstrainedTag certList;
			SBASN1Tree.TElASN1SimpleTag simpleTag;
			SBASN1Tree.TElASN1CustomTag customTag;
			SBCustomCertStorage.TElMemoryCertStorage certs;
			SBX509.TElX509Certificate cert;
			
			// Unicode Base64 is checked before plain Base64. size starts at the input length as
			// the buffer capacity and comes back as the decoded length.
			if (SBPEM.__Global.IsBase64UnicodeSequence(Reply))
			{
				SBUtils.__Global.SetLength(ref buf, (Reply != null ? Reply.Length : 0));
				SBEncoding.__Global.Base64UnicodeDecode(Reply, ref buf, ref size);
				SBUtils.__Global.SetLength(ref buf, size);
			}
			else if (SBPEM.__Global.IsBase64Sequence(Reply))
			{
				SBUtils.__Global.SetLength(ref buf, (Reply != null ? Reply.Length : 0));
				SBEncoding.__Global.Base64Decode(Reply, ref buf, ref size);
				SBUtils.__Global.SetLength(ref buf, size);
			}
			else
				buf = Reply;
			
			int error = 0x013703;
			if ((buf != null ? buf.Length : 0) == 0)
				return error;
			
			// Without certificates to check, the arrays get length 0 and every Get* accessor
			// returns its default, but the reply is still parsed.
			if (CertStorage == null || CertStorage.Count == 0)
			{
				error = 0x13701;
				fCount = 0;
			}
			else
				fCount = CertStorage.Count;
			
			// All reply state is reset before parsing, so after a failed call the accessors show
			// defaults or partial results, not the previous reply.
			FReplyCertificates.Clear();
			FThisUpdate = new DateTime[fCount];
			FNextUpdate = new DateTime[fCount];
			FRevocationTime = new DateTime[fCount];
			FRevocationReason = new int[fCount];
			FCertStatus = new short[fCount];
			FRespStatus = 2;
			FReplyNonce = SBUtils.__Global.EmptyBuffer;
			FReplyProducedAt = new DateTime(0);
			FServerCertKeyHash = SBUtils.__Global.EmptyBuffer;
			FServerName.Assign(new SBRDN.TElRelativeDistinguishedName());
			
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				// LoadFromBufferSingle returning -1 and throwing are both treated as an
				// undecodable reply.
				if (tag.LoadFromBufferSingle(buf) == -1)
					return error;
			}
			catch 
			{
				return error;
			}
			if (tag.Count == 0)
			{
				return error;
			}
			
			field = (tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			if (field == null || field.Count < 1)
			{
				return error;
			}
			
			simpleTag = (field.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
			if ((simpleTag == null) || (simpleTag.Content == null || simpleTag.Content.Length == 0))
				return error;
			// Only the first content byte of responseStatus is kept; for example, content 06 gives
			// FRespStatus 6.
			this.FRespStatus = simpleTag.Content[0];

			// If the response body is absent, a non-zero status still counts as a valid server
			// answer: 0 is returned and ServerResult carries the status. A zero status without a
			// body is an error.
			field = (field.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
			if ((field == null) || (field.Count < 1))
			{
				if (this.FRespStatus != 0)
				{
					error = 0;
					ServerResult = this.FRespStatus;
				}
				return error;
			}
			
			field = (field.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			if ((field == null) || (field.Count < 1))
				return error;
			
			simpleTag = (field.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
			
			if (simpleTag == null || simpleTag.Content == null || simpleTag.Content.Length == 0)
				return error;
			
			// Only the basic response type is accepted. Its OCTET STRING content is copied to
			// respData and decoded as the basic response.
			if (!(SBUtils.__Global.CompareMem(simpleTag.Content, SBOCSPCommon.__Global.SB_OCSP_OID_BASIC_RESPONSE.Data)))
				return error;
			
			simpleTag = (field.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
			if ((simpleTag == null) || (simpleTag.Content == null || simpleTag.Content.Length == 0))
				return error;
			SBUtils.__Global.SetLength(ref respData, simpleTag.Content.Length);
			SBUtils.__Global.Move(simpleTag.Content, 0, respData, 0, simpleTag.Content.Length);
			
			certs = new SBCustomCertStorage.TElMemoryCertStorage(null);
			tag = new SBASN1Tree.TElASN1ConstrainedTag();
			try
			{
				if (!tag.LoadFromBuffer(respData))
					return error;
			}
			catch
			{
				return error;
			}

			// FResponse is loaded from the whole decoded reply, not from the inner response data.
			// It throws on a basic response it can't parse, which is a malformed basic response.
			try
			{
				FResponse.Load(buf, 0, (buf != null ? buf.Length : 0));
			}
			catch
			{
				return 0x13709;
			}
			
			if (tag.Count == 0)
				return error;
			
			// From here on, every structural failure reports 0x13709.
			error = 0x13709;
			
			field = (tag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			if ((field == null) || (field.Count < 3))
				return error;
			
			if (!field.GetField(0).CheckType((byte) 48,true))
				return error;
			
			tbsTag = (field.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
			if (tbsTag == null)
				return error;
			
			// tbsResponseData is re-encoded into respData. These bytes are what the signature is
			// checked against and what ParseResponseData reads.
			temp = 0;
			SBUtils.__Global.SetLength(ref respData, temp);
			tbsTag.SaveToBuffer(ref respData, ref temp);
			SBUtils.__Global.SetLength(ref respData, temp);
			tbsTag.SaveToBuffer(ref respData, ref temp);
			SBUtils.__Global.SetLength(ref respData, temp);
			
			if (!field.GetField(1).CheckType((byte) 48,true))
				return error;
			
			algTag = (field.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
			if ((algTag == null) || (algTag.Count < 1))
				return error;
			
			// The algorithm identifier must begin with a primitive OID.
			if (algTag.GetField(0).IsConstrained)
				return error;
			
			simpleTag = (algTag.GetField(0) as SBASN1Tree.TElASN1SimpleTag);
			if ((simpleTag == null) || (simpleTag.Content == null || simpleTag.Content.Length == 0))
				return error;
			SBUtils.__Global.SetLength(ref signAlg, simpleTag.Content.Length);
			SBUtils.__Global.Move(simpleTag.Content, 0, signAlg, 0, simpleTag.Content.Length);

			// A constructed parameter is stored with its full encoding, a primitive one as bare
			// content. An ASN.1 NULL parameter has empty content, so signAlgParams stays empty.
			SBUtils.__Global.SetLength(ref signAlgParams, 0);
			if (algTag.Count > 1)
				if (algTag.GetField(1).IsConstrained)
				{
					paramsTag = (algTag.GetField(1) as SBASN1Tree.TElASN1ConstrainedTag);
					if (paramsTag != null && paramsTag.Count != 0)
					{
						temp = 0;
						paramsTag.SaveToBuffer(ref signAlgParams, ref temp);
						SBUtils.__Global.SetLength(ref signAlgParams, temp);
						paramsTag.SaveToBuffer(ref signAlgParams, ref temp);
					}
				}
				else
				{
					simpleTag = (algTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag);
					if ((simpleTag != null) && simpleTag.Content != null && simpleTag.Content.Length != 0)
					{
						SBUtils.__Global.SetLength(ref signAlgParams, simpleTag.Content.Length);
						SBUtils.__Global.Move(simpleTag.Content, 0, signAlgParams, 0, simpleTag.Content.Length);
					}
				}
			
			if (!field.GetField(2).CheckType((byte) 3,false))
				return error;
			
			simpleTag = (field.GetField(2) as SBASN1Tree.TElASN1SimpleTag);
			
			if ((simpleTag == null) || (simpleTag.Content == null || simpleTag.Content.Length == 0))
				return error;
			
			// Drops the BIT STRING's leading unused-bits byte; for example, content 00 AB CD
			// yields sig AB CD.
			SBUtils.__Global.SetLength(ref sig, simpleTag.Content.Length - 1);
			SBUtils.__Global.Move(simpleTag.Content, 1, sig, 0, simpleTag.Content.Length - 1);
			
			// Optional [0] certificate list. If present it must hold a non-empty SEQUENCE, and
			// each element is re-encoded, loaded into cert and added to certs.
			if (field.Count > 3)
			{
				if (!field.GetField(3).IsConstrained)
					return error;

				certsTag = (field.GetField(3) as SBASN1Tree.TElASN1ConstrainedTag);
				if ((certsTag == null) || (certsTag.Count < 1))
					return error;

				if (!(certsTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag).CheckType((byte) 48,true))
					return error;

				certList = (certsTag.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag);
				if ((certList == null) || (certList.Count < 1))
					return error;

				cert = new SBX509.TElX509Certificate(null);

				int vLen = certList.Count - 1;
				int j = 0;
				while(j <= vLen) {
					customTag = certList.GetField(j);
					temp = 0;
					SBUtils.__Global.SetLength(ref certBuf, temp);
					customTag.SaveToBuffer(ref certBuf, ref temp);
					SBUtils.__Global.SetLength(ref certBuf, temp);
					customTag.SaveToBuffer(ref certBuf, ref temp);
					cert.LoadFromBuffer(certBuf, 0, temp);
					certs.Add(cert, true);
					j++;
				}
			}

			// cert is reset so that only a signer located by ParseResponseData is used. If it is
			// still null afterwards, ValidateResponseSignature asks OnCertificateNeeded for one.
			cert = null;
			
			if (!ParseResponseData(respData, certs, ref cert))
				return error;
			
			// The embedded certificates are published and ServerResult is set once the response
			// data parses, even if the signature check then fails.
			certs.ExportTo(FReplyCertificates);
			ServerResult = this.FRespStatus;

			if (this.ValidateResponseSignature(respData, signAlg, signAlgParams, sig, cert))
				error = 0;
			else
				error = 0x13707;
			
			return error;
		}
		
		/// <summary>
		/// <para>Performs an OCSP request.</para>
		/// </summary>
		/// <remarks>
		/// <para>Subclasses of <see cref="TElOCSPClient"/> class override this method to provide specific communication mechanisms.</para>
		/// </remarks>
		/// <param name="ServerResult">
		/// <para>[out] Server response code.</para>
		/// </param>
		/// <param name="Reply">
		/// <para>[out] Server reply bytes.</para>
		/// </param>
		/// <returns>
		/// <para>Zero on success, non-zero on failure.</para>
		/// </returns>
		public virtual int PerformRequest(ref short ServerResult, ref byte[] Reply)
		{
			// The base implementation does no I/O and returns an empty Reply and 0.
			SBUtils.__Global.SetLength(ref Reply, 0);
			return 0;
		}
		
		/// <summary>
		/// <para>Returns time when OCSP reply was produced.</para>
		/// </summary>
		public DateTime ReplyProducedAt
		{
			get { return FReplyProducedAt; }
		}
		
		/// <summary>
		/// <para>Nonce encoded in OCSP response.</para>
		/// </summary>
		public byte[] ReplyNonce
		{
			get { return FReplyNonce; }
		}

		/// <summary>
		/// <para>Certificates provided in OCSP reply.</para>
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage ReplyCertificates
		{
			get { return FReplyCertificates; }
		}
		
		/// <summary>
		/// <para>Server name.</para>
		/// </summary>
		public SBRDN.TElRelativeDistinguishedName ServerName
		{
			get { return FServerName; }
		}
		
		/// <summary>
		/// <para>Hash of server certificate public key.</para>
		/// </summary>
		public byte[] ServerCertKeyHash
		{
			// Every ProcessReply call overwrites this, so a value set here lasts only until the
			// next reply.
			get { return FServerCertKeyHash; }
			set { FServerCertKeyHash = value; }
		}
		
		/// <summary>
		/// <para>The array of certificate statuses.</para>
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertStatus")]
		public short this[int Index]
		{
			get {
				// Index is the certificate's position in CertStorage at the time the reply was
				// processed.
				return GetCertStatus(Index);
			}
		}

		public DateTime get_RevocationTime(int Index)
		{
			return GetRevocationTime(Index);
		}

		public int get_RevocationReason(int Index)
		{
			return GetRevocationReason(Index);
		}

		public DateTime get_ThisUpdate(int Index)
		{
			return GetThisUpdate(Index);
		}

		public DateTime get_NextUpdate(int Index)
		{
			return GetNextUpdate(Index);
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public short GetCertStatus(int Index)
		{
			// An index out of range, or no reply processed yet, gives 2, the same value an
			// unmentioned certificate gets.
			if ((Index < 0) || (Index >= (FCertStatus != null ? FCertStatus.Length : 0)))
				return 2;
			else
				return FCertStatus[Index];
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DateTime GetThisUpdate(int Index)
		{
			// DateTime(0) stands for no value, here and in the two accessors below.
			if ((Index < 0) || (Index >= (FThisUpdate != null ? FThisUpdate.Length : 0)))
				return new DateTime(0);
			else
				return FThisUpdate[Index];
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DateTime GetNextUpdate(int Index)
		{
			if ((Index < 0) || (Index >= (FNextUpdate != null ? FNextUpdate.Length : 0)))
				return new DateTime(0);
			else
				return FNextUpdate[Index];
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public DateTime GetRevocationTime(int Index)
		{
			if ((Index < 0) || (Index >= (FRevocationTime != null ? FRevocationTime.Length : 0)))
				return new DateTime(0);
			else
				return FRevocationTime[Index];
		}
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public int GetRevocationReason(int Index)
		{
			// The stored reason is returned only for status 1; any other status, including an
			// index out of range, gives 1. GetCertStatus does the bounds check before the array is
			// read.
			if (GetCertStatus(Index) == 1)
				return FRevocationReason[Index];
			else
				return 1;
		}
		
		/// <summary>
		/// Only the reference is stored; the caller keeps ownership and Dispose doesn't free it.
		/// </summary>
		protected void SetCertStorage(SBCustomCertStorage.TElCustomCertStorage Value) { FCertStorage = Value; }
		protected void SetIssuerCertStorage(SBCustomCertStorage.TElCustomCertStorage Value) { FIssuerCertStorage = Value; }

		/// <summary>
		/// <para>List of certificates to check the revocation status for.</para>
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage CertStorage 
		{
			get { return FCertStorage; }
			set { SetCertStorage(value); }
		}
		
		/// <summary>
		/// <para>List of issuing certificates for checked certificates.</para>
		/// </summary>
		public SBCustomCertStorage.TElCustomCertStorage IssuerCertStorage
		{
			get { return FIssuerCertStorage; }
			set { SetIssuerCertStorage(value); }
		}
		
		
		public byte[] Nonce
		{
			get { return FNonce; }
			set { FNonce = value; }
		}
		
		public bool IncludeSignature
		{
			get { return FIncludeSignature; }
			set { FIncludeSignature = value; }
		}
		
		/// <summary>
		/// <para>The algorithm value to use for request signing.</para>
		/// </summary>
		/// <remarks>
		/// <para>If this value is set to <c>SB_ALGORITHM_UNKNOWN</c>, certificate from  the <see cref="SigningCertStorage"/> list will be used to determine the signature algorithm.</para>
		/// </remarks>
		public int SignatureAlgorithm 
		{
			get { return FSignatureAlgorithm; }
			set { FSignatureAlgorithm = value; }
		}
		
		public int Options
		{
			get { return FOptions; }
			set { FOptions = value; }
		}
		
		public TElOCSPResponse Response
		{
			get { return FResponse; }
		}
		
		public string URL
		{
			get { return FURL; }
			set { FURL = value; }
		}
		
		/// <summary>
		/// An explicit SignatureAlgorithm wins. Otherwise RSA keys give 11 in rsaPSS format and 3
		/// in any other format, DSA gives 5, ElGamal 14, EC 15, and any other key 32767.
		/// </summary>
		private int GetSigningAlgorithm(SBX509.TElX509Certificate Cert)
		{
			if (FSignatureAlgorithm != 32767)
				return FSignatureAlgorithm;
			else if (Cert.KeyMaterial is SBPublicKeyCrypto.TElRSAKeyMaterial)
				if ((Cert.KeyMaterial as SBPublicKeyCrypto.TElRSAKeyMaterial).KeyFormat == SBPublicKeyCrypto.TSBRSAKeyFormat.rsaPSS)
					return 11;
				else
					return 3;
			else if (Cert.KeyMaterial is SBPublicKeyCrypto.TElDSAKeyMaterial)
				return 5;
			else if (Cert.KeyMaterial is SBPublicKeyCrypto.TElElGamalKeyMaterial)
				return 14;
			else if (Cert.KeyMaterial is SBPublicKeyCrypto.TElECKeyMaterial)
				return 15;
			else
				return 32767;
		}
	}

#pragma warning restore 1591
}
