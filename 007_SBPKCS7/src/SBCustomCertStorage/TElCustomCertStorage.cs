/*
 * Provides the shared behaviour of a certificate storage whose subclasses supply the count,
 * indexed access, adding and removing; every other operation here is built on GetCount,
 * GetCertificates, Add and Remove. Issuer links are found by comparing RDN values and, when option
 * bit 1 is set, key identifiers. The indices of chain-end certificates are cached in FChains until
 * FRebuildChains is set again. Certificates are validated against the stored ones and an optional
 * CRL, and chains are built by repeated subject lookups. The storage converts to and from PKCS#7,
 * JKS and PFX buffers and streams, guarded by a shared resource taken with WaitToRead or
 * WaitToWrite and released with Done.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBStrUtils;
using SBCryptoProv;
using SBSymmetricCrypto;
using SBSharedResource;
namespace SBCustomCertStorage
{
	public abstract partial class TElCustomCertStorage : SBX509.TElBaseCertStorage
	{
		/// <summary>
		/// Bit 1, set by the constructor, makes IsIssuerCertificate also compare key identifiers
		/// after the names match.
		/// </summary>
		private short FOptions;
		protected internal bool FDisposed;
		protected internal bool FRebuildChains;
		/// <summary>
		/// Indices of certificates that no other stored certificate names as its issuer, in storage
		/// order; valid only while FRebuildChains is false.
		/// </summary>
		protected internal int[] FChains = null;
		protected internal SBCRL.TElCertificateRevocationList FCRL;
		/// <summary>
		/// Reader/writer guard; every WaitToRead or WaitToWrite here is paired with Done, and
		/// BeginRead/EndRead expose the same pairing to callers.
		/// </summary>
		protected internal SBSharedResource.TElSharedResource FSharedResource;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FCryptoProviderManager;

		/// <summary>
		/// Compares only country, state, locality, organization, unit and common name by string
		/// equality; any other name attribute is ignored.
		/// </summary>
		protected bool Equal(SBX509.TName N1, SBX509.TName N2)
		{

			if (((N1.Country == N2.Country) && (N1.StateOrProvince == N2.StateOrProvince)) && (N1.Locality == N2.Locality) && (N1.Organization == N2.Organization) && (N1.OrganizationUnit == N2.OrganizationUnit) && (N1.CommonName == N2.CommonName))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Passed as the alias callback in the sizing pass of SaveToStreamJKSEx: it makes every
		/// alias 64 characters long and returns true, so GetNextAlias uses it instead of the
		/// default name.
		/// </summary>
		protected bool AliasNeededInt(SBX509.TElX509Certificate Cert, ref string Alias)
		{
			SBUtils.__Global.SetLength(ref Alias, 64);
			return true;
		}

		/// <summary>
		/// A name match needs equal attribute counts, and then for each attribute of the subject's
		/// issuer RDN some value with the same OID in the issuer's subject RDN must have identical
		/// bytes. For example, an issuer RDN of CN=A, O=B matches a subject RDN of O=B, CN=A,
		/// because order is not compared.
		/// </summary>
		protected bool IsIssuerCertificate(SBX509.TElX509Certificate Subject, SBX509.TElX509Certificate Issuer)
		{
			bool Result = false;
			SBRDN.TElRelativeDistinguishedName sRDN, iRDN;
			int i, j;
			bool found;
			SBUtils.ArrayList values;

			sRDN = Subject.IssuerRDN;
			iRDN = Issuer.SubjectRDN;

			if (sRDN.Count != iRDN.Count) /* Fast test */
				return Result;

			values = new SBUtils.ArrayList();

			Result = true;

			for (i = 0; i <= sRDN.Count - 1; i++)
			{
				iRDN.GetValuesByOID(sRDN.get_OIDs(i), values);
				found = false;
				for (j = 0; j <= values.Count - 1; j++)
				{
					if (SBUtils.__Global.CompareMem((values[j] as System.Byte[]), sRDN[i]))
					{
						found = true;
						break;
					}
				}

				if (found == false)
				{
					Result = false;
					break;
				}
			}

			if (Result == false)
				return Result;

			// Without option bit 1 the name match alone decides.
			if ((Options & 1) == 0)
				return Result;

			// Key identifiers are compared only when the issuer carries a subject key identifier
			// and the subject carries an authority key identifier; if either is missing, the name
			// match stands.
			if ((((Issuer.Extensions.Included & 2) == 2) && ((Subject.Extensions.Included & 1) == 1)))
				Result = SBUtils.__Global.CompareContent(Issuer.Extensions.SubjectKeyIdentifier.KeyIdentifier, Subject.Extensions.AuthorityKeyIdentifier.KeyIdentifier);
			return Result;
		}

		/// <summary>
		/// Marks every certificate that GetIssuerCertificate reports as the issuer of another
		/// stored certificate; the unmarked ones are chain ends. With [root, intermediate, leaf],
		/// the intermediate maps to 0, the leaf to 1, and the self-signed root to -1, so FChains
		/// becomes [2].
		/// </summary>
		protected void BuildAllChains()
		{
			int i, j;
			bool[] used = null;

			FSharedResource.WaitToRead();

			SBUtils.__Global.SetLength(ref used, this.Count);
			for (i = 0; i <= this.Count - 1; i++)
				used[i] = false;
			for (i = 0; i <= this.Count - 1; i++)
			{
				j = this.GetIssuerCertificate(this[i]);
				if (j >= 0)
					used[j] = true;
			}

			// FChains is emptied and then grown by one slot per chain end, keeping the indices in
			// ascending order.
			SBUtils.__Global.SetLength(ref FChains, 0);
			for (i = 0; i <= this.Count - 1; i++)
			{
				if (!used[i])
				{
					j = (FChains != null) ? FChains.Length : 0;
					System.Array.Resize(ref FChains, j + 1);
					FChains[j] = i;
				}
			}

			// Cleared only after the rebuild completes, so GetChain and GetChainCount reuse the
			// result until Add or Clear sets the flag again.
			FRebuildChains = false;

			FSharedResource.Done();
		}

		protected virtual int GetCount()
		{
			return 0;
		}

		/// <summary>
		/// Rebuilds lazily, so the first call after any Add or Clear pays for the full issuer scan.
		/// </summary>
		protected int GetChainCount()
		{
			if (FRebuildChains)
				this.BuildAllChains();

			return (FChains != null) ? FChains.Length : 0;
		}

		protected void SetCRL(SBCRL.TElCertificateRevocationList Value)
		{
			if (FCRL != Value)
				FCRL = Value;
		}

		protected void SetCryptoProviderManager(SBCryptoProv.TElCustomCryptoProviderManager Value)
		{
			if (FCryptoProviderManager != Value)
				FCryptoProviderManager = Value;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public virtual SBX509.TElX509Certificate GetCertificates(int Index)
		{
			return null;
		}

		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public int GetChain(int Index)
		{
			// Index values outside the cached array give -1 instead of throwing.
			if (FRebuildChains)
				BuildAllChains();

			if (Index >= 0 && Index < ((FChains != null) ? FChains.Length : 0))
				return FChains[Index];
			else
				return -1;
		}

		/// <summary>
		/// FDisposed makes repeated calls do nothing; the shared resource is freed only on explicit
		/// disposal, and base.Dispose runs even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object tempObject;
						tempObject = FSharedResource;
						SBUtils.__Global.FreeAndNil(ref tempObject);
						FSharedResource = tempObject as TElSharedResource;
						System.GC.SuppressFinalize(this);
					}

					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElCustomCertStorage(SBUtils.Component Owner)
		{
			// Starts dirty, so the first chain query builds FChains.
			FRebuildChains = true;
			FSharedResource = new TElSharedResource();
			FOptions = 1;
			FDisposed = false;
		}

		public virtual SBX509.TSBCertificateValidity Validate(SBX509.TElX509Certificate Certificate, ref int Reason, DateTime ValidityMoment)
		{
			return Validate(Certificate, ref Reason, false, ValidityMoment);
		}

		/// <summary>
		/// Reason is a bit mask that starts as "not found"; bits are added for date, signature and
		/// revocation problems and cleared when the certificate is located. 0xFFFF ^ bit clears one
		/// bit, e.g. Reason 40 (32|8) becomes 8.
		/// </summary>
		public virtual SBX509.TSBCertificateValidity Validate(SBX509.TElX509Certificate Certificate, ref int Reason, bool CheckCACertDates, DateTime ValidityMoment)
		{
			const int ReasonRevoked = 2;
			const int ReasonNotYetValid = 4;
			const int ReasonExpired = 8;
			const int ReasonInvalidSignature = 16;
			const int ReasonCertNotFound = 32;

			SBUtils.__Global.CheckLicenseKey();
			int i;
			double ValidMoment;
			SBX509.TElX509Certificate aCert;
			SBX509.TSBCertificateValidity Result;

			Result = SBX509.TSBCertificateValidity.cvOk;
			Reason = ReasonCertNotFound;

			try
			{
				// A default DateTime converts to OA date 0, which selects the current UTC time.
				ValidMoment = ValidityMoment.ToOADate();
				if (ValidMoment == 0)
				{
					ValidMoment = System.DateTime.Now.ToUniversalTime().ToOADate();
				}

				if (!(Certificate.ValidFrom.ToOADate() <= ValidMoment && Certificate.ValidTo.ToOADate() >= ValidMoment))
				{
					if (Certificate.ValidFrom.ToOADate() > ValidMoment)
						Reason |= ReasonNotYetValid;

					if (Certificate.ValidTo.ToOADate() < ValidMoment)
						Reason |= ReasonExpired;

					Result = SBX509.TSBCertificateValidity.cvInvalid;
				}
				// A self-signed certificate counts as found; if its own signature checks out, it
				// returns here without consulting the CRL or the storage.
				if (Certificate.SelfSigned)
				{
					if (Result != SBX509.TSBCertificateValidity.cvInvalid)
						Result = SBX509.TSBCertificateValidity.cvSelfSigned;

					Reason &= (0xFFFF ^ ReasonCertNotFound);

					if (!Certificate.Validate())
					{
						Result = SBX509.TSBCertificateValidity.cvInvalid;
						Reason |= ReasonInvalidSignature;
					}
					else
						return Result;
				}

				// A CRL hit marks the result invalid but does not stop the search, so Reason can
				// carry both the revoked and the found status.
				if ((FCRL != null) && FCRL.IsPresent(Certificate))
				{
					Result = SBX509.TSBCertificateValidity.cvInvalid;
					Reason |= ReasonRevoked;
				}

				FSharedResource.WaitToRead();
				try
				{
					for (i = 0; i <= this.GetCount() - 1; i++)
					{
						aCert = GetCertificates(i);
						// The dates of each stored certificate visited before a match are checked,
						// and one out of range marks the result invalid even if it is not the
						// issuer.
						if (CheckCACertDates)
						{
							if (!(aCert.ValidFrom.ToOADate() <= ValidMoment && aCert.ValidTo.ToOADate() >= ValidMoment))
							{
								if (aCert.ValidFrom.ToOADate() > ValidMoment)
									Reason |= ReasonNotYetValid;

								if (aCert.ValidTo.ToOADate() < ValidMoment)
									Reason |= ReasonExpired;

								Result = SBX509.TSBCertificateValidity.cvInvalid;
							}
						}

						// A matching issuer whose signature fails does not end the loop; a later
						// issuer that verifies clears the signature bit and returns, but Result
						// stays cvInvalid.
						if (this.IsIssuerCertificate(Certificate, aCert))
						{
							if (Certificate.ValidateWithCA(aCert))
							{
								Reason &= (0xFFFF ^ ReasonInvalidSignature);
								Reason &= (0xFFFF ^ ReasonCertNotFound);
								return Result;
							}

							Reason |= ReasonInvalidSignature;
							Reason &= (0xFFFF ^ ReasonCertNotFound);
							Result = SBX509.TSBCertificateValidity.cvInvalid;
						}
						else
						if (((Certificate.CertificateSize == aCert.CertificateSize) && SBUtils.__Global.CompareMem(Certificate.CertificateBinary, aCert.CertificateBinary)))
						{
							Reason &= (0xFFFF ^ ReasonInvalidSignature);
							Reason &= (0xFFFF ^ ReasonCertNotFound);
							return Result;
						}
					}
				}
				finally
				{
					FSharedResource.Done();
				}

				// If no issuer or copy was found, the "not found" bit survives and forces
				// cvInvalid.
				if ((Reason & ReasonCertNotFound) == ReasonCertNotFound)
					Result = SBX509.TSBCertificateValidity.cvInvalid;
			}
			catch
			{
				Result = SBX509.TSBCertificateValidity.cvStorageError;
			}

			return Result;
		}

		/// <summary>
		/// Subclasses store the certificate; this base only marks the chain cache stale.
		/// </summary>
		public virtual void Add(SBX509.TElX509Certificate Certificate, [System.Runtime.InteropServices.DefaultParameterValue(true)]
		bool CopyPrivateKey)
		{
			FRebuildChains = true;
		}

		public virtual void Remove(int Index)
		{
		}

		/// <summary>
		/// Each certificate is added with its private key copied.
		/// </summary>
		public virtual void ExportTo(TElCustomCertStorage Storage)
		{
			SBUtils.__Global.CheckLicenseKey();
			int i;

			for (i = 0; i <= this.Count - 1; i++)
			{
				Storage.Add(this[i], true);
			}
		}

		public int LoadFromBufferPKCS7(byte[] Buffer)
		{
			byte[] tmpArr = null;
			SBPKCS7.TElPKCS7Message Store;
			int i;
			int Result;
			int tmpArrSz;
			string tmpS;

			// The input's encoding is detected in order: Base64 of UTF-16 text, plain Base64, PEM,
			// and otherwise raw DER. tmpArrSz starts at the input length and is updated by the
			// decoder to the decoded size.
			tmpArrSz = SBUtils.__Global.Len(Buffer);
			if (SBPEM.__Global.IsBase64UnicodeSequence(Buffer))
			{
				SBUtils.__Global.SetLength(ref tmpArr, tmpArrSz);
				SBEncoding.__Global.Base64UnicodeDecode(Buffer, ref tmpArr, ref tmpArrSz);
			}
			else
			if (SBPEM.__Global.IsBase64Sequence(Buffer))
			{
				SBUtils.__Global.SetLength(ref tmpArr, tmpArrSz);
				SBEncoding.__Global.Base64Decode(Buffer, ref tmpArr, ref tmpArrSz);
			}
			else
			if (SBPEM.__Global.IsPEMSequence(Buffer))
			{
				SBUtils.__Global.SetLength(ref tmpArr, tmpArrSz);
				tmpS = SBUtils.__Global.StringOfBytes(Buffer);
				// Strips exactly the lengths of the BEGIN and END CERTIFICATE markers from the two
				// ends and decodes the text between them.
				tmpS = tmpS.Substring("-----BEGIN CERTIFICATE-----".Length, tmpS.Length - "-----BEGIN CERTIFICATE-----".Length - "-----END CERTIFICATE-----".Length);
				SBEncoding.__Global.Base64Decode(SBUtils.__Global.BytesOfString(tmpS), ref tmpArr, ref tmpArrSz);
			}
			else
				tmpArr = Buffer;

			Store = new SBPKCS7.TElPKCS7Message();
			try
			{
				Result = Store.LoadFromBuffer(tmpArr);
				// A nonzero parser code is returned to the caller as is; a parsed message that is
				// not signed data throws instead.
				if (Result != 0)
				{
					return Result;
				}

				if (Store.ContentType != SBPKCS7.TSBPKCS7ContentType.ctSignedData)
				{
					throw new SBCustomCertStorage.EElCertStorageError("No signed data found");
				}

				// Certificates are added under the write lock, so readers never see a partial
				// import.
				FSharedResource.WaitToWrite();
				try
				{
					for (i = 0; i <= Store.SignedData.Certificates.Count - 1; i++)
					{
						Add(Store.SignedData.Certificates[i], true);
					}
				}
				finally
				{
					FSharedResource.Done();
				}
			}
			finally
			{
				object tempObject;
				tempObject = Store;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Store = tempObject as SBPKCS7.TElPKCS7Message;
			}
			return Result;
		}

		public bool SaveToBufferPKCS7(ref byte[] Buffer, ref int Size)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBPKCS7.TElPKCS7Message Store;

			// The read lock is held while the certificates are copied and encoded, and released in
			// the finally block together with freeing the message.
			FSharedResource.WaitToRead();

			Store = new SBPKCS7.TElPKCS7Message();
			Store.ContentType = SBPKCS7.TSBPKCS7ContentType.ctSignedData;
			try
			{
				// The message carries version 1 signed data with only the certificate list filled.
				Store.SignedData.Version = 1;
				ExportTo(Store.SignedData.Certificates);
				return Store.SaveToBuffer(ref Buffer, ref Size);
			}
			finally
			{
				FSharedResource.Done();

				object tempObject;
				tempObject = Store;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Store = tempObject as SBPKCS7.TElPKCS7Message;
			}
		}

		public int LoadFromStreamPKCS7(System.IO.Stream Stream, [System.Runtime.InteropServices.DefaultParameterValue(0)]
		int Count)
		{
			byte[] Buffer = null;
			// Count 0 means the rest of the stream; a larger Count is capped at the remaining
			// bytes.
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)(SBUtils.__Global.Min(Count, (Stream.Length - Stream.Position)));

			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, Count);

			return this.LoadFromBufferPKCS7(Buffer);
		}

		public bool SaveToStreamPKCS7(System.IO.Stream Stream)
		{
			byte[] Buffer = null;
			bool Result;
			int Size = 0;

			// The first call runs with an empty buffer to learn the needed Size, and the second
			// fills the resized buffer.
			SBUtils.__Global.SetLength(ref Buffer, 0);
			this.SaveToBufferPKCS7(ref Buffer, ref Size);
			SBUtils.__Global.SetLength(ref Buffer, Size);

			Result = this.SaveToBufferPKCS7(ref Buffer, ref Size);
			if (Result)
			{
				Stream.Write(Buffer, 0, Size);
			}
			return Result;
		}

		/// <summary>
		/// For a key entry, only the first certificate of its chain receives the private key, while
		/// the others are added as they are. Trusted entries are added directly. A buffer that the
		/// JKS parser rejects adds nothing and still returns true.
		/// </summary>
		public bool LoadFromBufferJKS(byte[] Buffer, string Pass, [System.Runtime.InteropServices.DefaultParameterValue(null)]
		SBJKS.TElJKSPasswordEvent OnPasswordNeeded)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBJKS.TElJKS Store;
			int i, j, Index;
			SBX509.TElX509Certificate aCert;
			byte[] PrivateKey = null;
			string tmpPass, Alias;
			bool gpReaded;
			bool Result = true;
			int BufferSz;

			Store = new SBJKS.TElJKS();
			try
			{
				Index = 0;
				BufferSz = SBUtils.__Global.Len(Buffer);
				if (Store.LoadFromBuffer(Buffer, BufferSz, ref Index, Pass) == 0)
				{
					for (i = 0; i <= Store.Entries_Count - 1; i++)
					{
						if (Store.get_IsPrivateKey(i))
						{
							// Store[i] is the number of certificates in entry i.
							for (j = 0; j <= Store[i] - 1; j++)
							{
								if (j > 0)
									Add(Store.GetKeyCertificate(i, j), true);
								else
								{
									aCert = Store.GetKeyCertificate(i, j);
									Alias = Store.GetAlias(i);
									gpReaded = true;
									tmpPass = Pass;
									// First tries Pass, then asks OnPasswordNeeded for each new
									// attempt until the key decrypts; a missing callback or one
									// that returns false stops the retries.
									while (!Store.GetPrivateKey(i, tmpPass, ref PrivateKey))
									{
										tmpPass = "";
										if ((OnPasswordNeeded == null) || !OnPasswordNeeded(Alias, ref tmpPass))
										{
											gpReaded = false;
											break;
										}
									}
									if (gpReaded)
									{
										try
										{
											aCert.LoadKeyFromBuffer(PrivateKey);
										}
										catch
										{
											Result = false;
										}
									}
									else
										Result = false;
									// The certificate is added even when its key could not be read
									// or loaded; Result false reports that loss.
									Add(aCert, true);
								}
							}
						}
						else
							Add(Store.GetTrustedCertificate(i), true);
					}
				}
			}
			finally
			{
				object tempObject;
				tempObject = Store;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Store = tempObject as SBJKS.TElJKS;
			}
			return Result;
		}

		public bool SaveToBufferJKS(ref byte[] Buffer, string Pass, ref int Size)
		{
			return SaveToBufferJKSEx(ref Buffer, Pass, ref Size, null);
		}

		/// <summary>
		/// The callback may supply the alias; otherwise names run alias1, alias2 and so on. The
		/// counter advances on every call, so after one callback-named entry the next default name
		/// is alias2.
		/// </summary>
		private string GetNextAlias(SBX509.TElX509Certificate Cert, SBJKS.TElJKSAliasNeededEvent OnAliasNeeded, ref int CurrAliasIndex)
		{
			bool tmp;
			string Result = "";
			tmp = false;
			if (OnAliasNeeded != null)
				tmp = OnAliasNeeded(Cert, ref Result);
			if (!tmp)
				Result = "alias" + SBUtils.__Global.IntToStr(CurrAliasIndex);
			CurrAliasIndex++;
			return Result;
		}

		public bool SaveToBufferJKSEx(ref byte[] Buffer, string Pass, ref int Size, SBJKS.TElJKSAliasNeededEvent OnAliasNeeded)
		{
			SBUtils.__Global.CheckLicenseKey();
			int i, AliasIndex;
			SBJKS.TElJKS Store;
			byte[] key = null;
			int CurrAliasIndex = 1;

			Store = new SBJKS.TElJKS();
			try
			{
				for (i = 0; i <= this.Count - 1; i++)
				{
					if (this[i].PrivateKeyExists)
					{
						SBUtils.__Global.SetLength(ref key, 0);
						this[i].SaveKeyToBuffer(out key);
						// AddPrivateKey and AddTrustedCertificate return a 1-based position, hence
						// the -1 when attaching the certificate and the alias.
						AliasIndex = Store.AddPrivateKey(Pass, key);
						Store.AddKeyCertificate(AliasIndex - 1, this[i]);
						Store.SetAlias(AliasIndex - 1, GetNextAlias(this[i], OnAliasNeeded, ref CurrAliasIndex));
					}
					else
					{
						AliasIndex = Store.AddTrustedCertificate(this[i]);
						Store.SetAlias(AliasIndex - 1, GetNextAlias(this[i], OnAliasNeeded, ref CurrAliasIndex));
					}
				}

				byte[] tmpArr = Buffer;
				int tmpArrLen;
				if (tmpArr != null)
					tmpArrLen = tmpArr.Length;
				else
					tmpArrLen = 0;

				// Size protocol: an empty buffer or a Size below the required length sets Size to
				// that length and returns false without writing; otherwise the store is encoded
				// into Buffer.
				if ((tmpArrLen == 0) || (Size < Store.GetSaveBufferSize()))
				{
					Size = Store.GetSaveBufferSize();
					return false;
				}
				else
				{
					AliasIndex = 0;
					return Store.SaveToBuffer(ref Buffer, Size, ref AliasIndex, Pass) == 0;
				}
			}
			finally
			{
				object tempObject;
				tempObject = Store;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				Store = tempObject as SBJKS.TElJKS;
			}
		}

		public bool LoadFromStreamJKS(System.IO.Stream Stream, string Pass, [System.Runtime.InteropServices.DefaultParameterValue(0)]
		int Count, [System.Runtime.InteropServices.DefaultParameterValue(null)]
		SBJKS.TElJKSPasswordEvent OnPasswordNeeded)
		{
			byte[] Buffer = null;

			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)(SBUtils.__Global.Min(Count, Stream.Length - Stream.Position));

			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, Count);

			return LoadFromBufferJKS(Buffer, Pass, OnPasswordNeeded);
		}

		public bool SaveToStreamJKS(System.IO.Stream Stream, string Pass)
		{
			return SaveToStreamJKSEx(Stream, Pass, null);
		}

		public bool SaveToStreamJKSEx(System.IO.Stream Stream, string Pass, SBJKS.TElJKSAliasNeededEvent OnAliasNeeded)
		{
			byte[] Buffer = null;
			bool Result;
			int Size = 0;

			SBUtils.__Global.SetLength(ref Buffer, 0);
			// The sizing pass uses the 64-character aliases from AliasNeededInt, and the writing
			// pass uses the caller's callback.
			SaveToBufferJKSEx(ref Buffer, Pass, ref Size, AliasNeededInt);
			SBUtils.__Global.SetLength(ref Buffer, Size);

			Result = SaveToBufferJKSEx(ref Buffer, Pass, ref Size, OnAliasNeeded);
			if (Result)
			{
				Stream.Write(Buffer, 0, Size);
			}
			return Result;
		}

		public int LoadFromBufferPFX(byte[] Buffer, string Password)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBPKCS12.TElPKCS12Message Store;
			int i;
			int Result;

			Store = new SBPKCS12.TElPKCS12Message();

			// The provider manager is applied only if one was set; Result 0 means the message
			// parsed, and only then are its certificates added.
			if (FCryptoProviderManager != null)
				Store.CryptoProviderManager = FCryptoProviderManager;
			Store.Password = Password;
			Result = Store.LoadFromBuffer(Buffer);
			if (Result == 0)
			{
				for (i = 0; i <= Store.Certificates.Count - 1; i++)
				{
					Add(Store.Certificates[i], true);
				}
			}
			object tempObject;
			tempObject = Store;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Store = tempObject as SBPKCS12.TElPKCS12Message;
			return Result;
		}

		public int SaveToBufferPFX(ref byte[] Buffer, ref int Size, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBPKCS12.TElPKCS12Message Store;
			int i, Result;

			Store = new SBPKCS12.TElPKCS12Message();
			Store.Password = Password;
			Store.KeyEncryptionAlgorithm = KeyEncryptionAlgorithm;
			Store.CertEncryptionAlgorithm = CertEncryptionAlgorithm;
			// Fixed iteration count for the key derivation; the algorithm identifiers are passed
			// through unchanged.
			Store.Iterations = 2048;

			for (i = 0; i <= this.Count - 1; i++)
			{
				Store.Certificates.Add(this[i], true);
			}

			Result = Store.SaveToBuffer(ref Buffer, ref Size);
			object tempObject;
			tempObject = Store;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			Store = tempObject as SBPKCS12.TElPKCS12Message;
			return Result;
		}

		public int SaveToBufferPFX(ref byte[] Buffer, int StartIndex, ref int Size, string Password)
		{
			// Encodes into a temporary buffer of Size bytes with the same default algorithm
			// identifiers as SaveToStreamPFX(Stream, Password), then copies the output into Buffer
			// at StartIndex on success, so Buffer needs Size bytes of room from there.
			byte[] tmpBuf = null;
			SBUtils.__Global.SetLength(ref tmpBuf, Size);
			int Result = SaveToBufferPFX(ref tmpBuf, ref Size, Password, 29187, 29189);
			if (Result == 0)
				SBUtils.__Global.Move(tmpBuf, 0, Buffer, StartIndex, Size);
			return Result;
		}

		public int LoadFromStreamPFX(System.IO.Stream Stream, string Password, [System.Runtime.InteropServices.DefaultParameterValue(0)]
		int Count)
		{
			byte[] Buffer = null;
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			else
				Count = (int)(SBUtils.__Global.Min(Count, (Stream.Length - Stream.Position)));

			SBUtils.__Global.SetLength(ref Buffer, Count);
			Stream.Read(Buffer, 0, Count);

			return this.LoadFromBufferPFX(Buffer, Password);
		}

		public int SaveToStreamPFX(System.IO.Stream Stream, string Password, int KeyEncryptionAlgorithm, int CertEncryptionAlgorithm)
		{
			byte[] Buffer = null;
			int Result;
			int Size = 0;

			// Same two-pass sizing as the other stream savers: the first result only sets Size.
			SBUtils.__Global.SetLength(ref Buffer, 0);
			this.SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			SBUtils.__Global.SetLength(ref Buffer, Size);

			Result = this.SaveToBufferPFX(ref Buffer, ref Size, Password, KeyEncryptionAlgorithm, CertEncryptionAlgorithm);
			if (Result == 0)
			{
				Stream.Write(Buffer, 0, Size);
			}
			return Result;
		}

		public int SaveToStreamPFX(System.IO.Stream Stream, string Password)
		{
			return SaveToStreamPFX(Stream, Password, 29187, 29189);
		}

		public SBX509.TElX509CertificateChain BuildChain(SBX509.TElX509Certificate Certificate)
		{
			SBX509.TElX509Certificate tmpSubject, tmpIssuer;
			int tmpIndex;

			SBX509.TElX509CertificateChain Result;
			TElCertificateLookup Lookup;
			SBUtils.ArrayList addedCertificates;

			Result = new SBX509.TElX509CertificateChain((SBUtils.TSBComponentBase)null);

			tmpSubject = Certificate;
			if (tmpSubject != null)
			{
				addedCertificates = new SBUtils.ArrayList();
				try
				{
					tmpIssuer = tmpSubject;

					AddToChain(Result, tmpSubject);
					addedCertificates.Add(tmpSubject);

					Lookup = new TElCertificateLookup((SBUtils.Component)null);
					Lookup.SubjectRDN.Assign(tmpSubject.IssuerRDN);
					Lookup.Criteria = 2;

					Lookup.Options = 3;
					tmpIndex = FindFirst(Lookup);
					while (tmpIndex != -1)
					{
						tmpSubject = this[tmpIndex];
						if (addedCertificates.IndexOf(tmpSubject) >= 0)
							break;

						if (tmpSubject != tmpIssuer)
						{
							AddToChain(Result, tmpSubject);
							addedCertificates.Add(tmpSubject);
						}
						tmpIssuer = tmpSubject;

						Lookup.SubjectRDN.Assign(tmpSubject.IssuerRDN);
						tmpIndex = FindFirst(Lookup);
					}
				}
				finally
				{
					object tempObject;
					tempObject = addedCertificates;
					SBUtils.__Global.FreeAndNil(ref tempObject);
					addedCertificates = tempObject as SBUtils.ArrayList;
				}
			}
			return Result;
		}

		public SBX509.TElX509CertificateChain BuildChain(int ChainIndex)
		{
			// Indices past the last chain give null.
			if (ChainIndex > this.ChainCount - 1)
				return null;
			else
				return BuildChain(this[this.get_Chains(ChainIndex)]);
		}

		/// <summary>
		/// Matches on identical encoded bytes and returns the first such index.
		/// </summary>
		public virtual int IndexOf(SBX509.TElX509Certificate Certificate)
		{
			SBUtils.__Global.CheckLicenseKey();
			int i;

			for (i = 0; i <= this.Count - 1; i++)
			{
				SBX509.TElX509Certificate c = this[i];
				if (SBUtils.__Global.CompareMem(c.CertificateBinary, Certificate.CertificateBinary))
				{
					return i;
				}
			}
			return -1;
		}

		public bool IsPresent(SBX509.TElX509Certificate Certificate)
		{
			return IndexOf(Certificate) >= 0;
		}

		/// <summary>
		/// Removes index 0 until Count reaches 0, so Remove must shrink Count or this never ends.
		/// </summary>
		public virtual void Clear()
		{
			while (this.Count > 0)
				Remove(0);

			FRebuildChains = true;
		}

		public int FindByHashSHA1(SBUtils.TMessageDigest160 Digest)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBUtils.TMessageDigest160 Hash;
			int i;
			SBX509.TElX509Certificate Cert;

			int Result = -1;
			// Hashes the DER encoding of each stored certificate and returns the first match, or
			// -1.
			for (i = 0; i <= this.GetCount() - 1; i++)
			{
				Cert = GetCertificates(i);
				Hash = SBSHA.__Global.HashSHA1(Cert.CertificateBinary, (uint)SBUtils.__Global.Len(Cert.CertificateBinary));
				if (SBUtils.__Global.CompareMD160(Hash, Digest))
				{
					Result = i;
					break;
				}
			}

			return Result;
		}

		public int FindByHashMD5(SBUtils.TMessageDigest128 Digest)
		{
			SBUtils.__Global.CheckLicenseKey();
			SBUtils.TMessageDigest128 Hash;
			int i;
			SBX509.TElX509Certificate Cert;

			int Result = -1;
			for (i = 0; i <= this.GetCount() - 1; i++)
			{
				Cert = GetCertificates(i);
				Hash = SBMD.__Global.HashMD5(Cert.CertificateBinary, (uint)SBUtils.__Global.Len(Cert.CertificateBinary));
				if (SBUtils.__Global.CompareMD128(Hash, Digest))
				{
					Result = i;
					break;
				}
			}

			return Result;
		}

		/// <summary>
		/// Returns the first stored certificate that passes IsIssuerCertificate and whose MD5 hash
		/// differs from the subject's, so a self-signed certificate is never reported as its own
		/// issuer; -1 if none qualifies.
		/// </summary>
		public virtual int GetIssuerCertificate(SBX509.TElX509Certificate Certificate)
		{
			SBUtils.__Global.CheckLicenseKey();
			int i;
			SBX509.TElX509Certificate PotentialIssuer;
			SBUtils.TMessageDigest128 Digest, Digest1;
			int Result = -1;
			for (i = 0; i <= this.Count - 1; i++)
			{
				PotentialIssuer = this[i];
				if (this.IsIssuerCertificate(Certificate, PotentialIssuer))
				{
					Digest = Certificate.GetHashMD5();
					Digest1 = PotentialIssuer.GetHashMD5();
					if (!SBUtils.__Global.CompareMD128(Digest, Digest1))
					{
						Result = i;
						break;
					}
				}
			}
			return Result;
		}

		public int FindFirst(TElCertificateLookup Lookup)
		{
			// Resetting the last index to -1 makes the lookup scan from the start of the storage;
			// FindNext continues after the previous hit.
			Lookup.FLastIndex = -1;
			return FindNext(Lookup);
		}

		public int FindNext(TElCertificateLookup Lookup)
		{
			return Lookup.FindNext(this);
		}

		public virtual void ImportFrom(SBX509.TElX509CertificateChain Chain)
		{
			ImportFrom(Chain, true);
		}

		public virtual void ImportFrom(SBX509.TElX509CertificateChain Chain, bool ImportEndEntity)
		{
			int i, Start;
			if (ImportEndEntity)
				Start = 0;
			else
				Start = 1;
			// Start 1 skips the chain's first entry; Contains keeps certificates already stored
			// from being added twice.
			for (i = Start; i <= Chain.Count - 1; i++)
			{
				if (!this.Contains(Chain[i]))
					Add(Chain[i], true);
			}
		}

		public void BeginRead()
		{
			FSharedResource.WaitToRead();
		}

		public bool Contains(SBX509.TElX509Certificate Certificate)
		{
			int Index;
			SBX509.TElX509Certificate aCert;
			bool Result = false;

			// The SHA-1 search narrows the candidate, and Equals then confirms it against the
			// stored certificate.
			Index = FindByHashSHA1(Certificate.GetHashSHA1());
			if (Index != -1)
			{
				aCert = this[Index];
				Result = Certificate.Equals(aCert);
			}

			return Result;
		}

		public void EndRead()
		{
			FSharedResource.Done();
		}

		public virtual TElCustomCertStorage.MetaClass GetMetaClass()
		{
			return TElCustomCertStorage.MetaClass.instance;
		}

		public static bool ReadOnly()
		{
			return TElCustomCertStorage.MetaClass.instance.ReadOnly();
		}

		/// <summary>
		/// Describes the type for class-reference use; both constructors throw because the storage
		/// is abstract, and this base reports that it is not read-only.
		/// </summary>
		public class MetaClass
		{
			public static TElCustomCertStorage.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public virtual System.Type ActualType
			{
				get
				{
					return typeof(SBCustomCertStorage.TElCustomCertStorage);
				}
			}
			public virtual bool ReadOnly()
			{
				return false;
			}

			public object @new()
			{
				throw new Exception("Abstract Class");
			}

			public object @new(SBUtils.Component Owner)
			{
				throw new Exception("Abstract Class");
			}

			internal static readonly MetaClass instance = new MetaClass();

			protected internal MetaClass()
			{
			}
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// Every access goes through the virtual GetCertificates, which returns null in this base.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Certificates")]
		public SBX509.TElX509Certificate this[int Index]
		{
			get
			{
				return GetCertificates(Index);
			}
		}

		public int ChainCount
		{
			get
			{
				// Reading this property triggers a chain rebuild when the cache is stale.
				return GetChainCount();
			}
		}

		public int get_Chains(int Index)
		{
			return GetChain(Index);
		}

		public SBCRL.TElCertificateRevocationList CRL
		{
			get
			{
				return this.FCRL;
			}
			set
			{
				SetCRL(value);
			}
		}

		public SBCryptoProv.TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return this.FCryptoProviderManager;
			}
			set
			{
				SetCryptoProviderManager(value);
			}
		}

		public short Options
		{
			get
			{
				return FOptions;
			}
			set
			{
				FOptions = value;
			}
		}
	}
}
