/*
 * Provides a certificate search filter and two certificate storages built on TElCustomCertStorage.
 * TElCertificateLookup holds a set of criteria and scans a storage by index, starting just after
 * its last hit, so repeated FindNext calls walk through every matching certificate until -1 comes
 * back. TElMemoryCertStorage keeps cloned certificates in a list guarded by the read/write lock
 * FSharedResource. TElFileCertStorage keeps the same kind of list but fills it lazily from a file
 * through LoadFromBufferPKCS7 on first access, and writes it back through SaveToBufferPKCS7 on
 * request or according to its save flags. EElCertStorageError is raised when an empty file storage
 * cannot be created.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using SBStringList;
using SBRDN;
using SBX509;
using SBHashFunction;
using SBUtils;
using SBCryptoProv;

namespace SBCustomCertStorage
{
	/// <summary>
	/// Search filter over a TElCustomCertStorage. Criteria bits choose which tests run. Without
	/// loLookupAll a certificate is returned when any enabled test passes; with it, every enabled
	/// test must pass. FLastIndex carries the scan position between FindNext calls.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElCertificateLookup : SBUtils.TSBControlBase
	{
		/// <summary>
		/// Bit flags combined into Criteria; each set bit enables one test in FindNext.
		/// </summary>
		private const int cloIssuer = 1;
		private const int cloSubject = 2;
		private const int cloValidityDates = 4;
		private const int cloPublicKeyAlgorithm = 8;
		private const int cloSignatureAlgorithm = 16;
		private const int cloPublicKeySize = 32;
		private const int cloAuthorityKeyIdentifier = 64;
		private const int cloSubjectKeyIdentifier = 128;
		private const int cloKeyUsage = 256;
		private const int cloEmail = 512;
		private const int cloSerialNumber = 1024;
		private const int cloPublicKeyHash = 2048;
		private const int cloCertificateHash = 4096;

		/// <summary>
		/// Bit flags for Options. loLookupAll turns the any-test-passes rule into all-tests-pass,
		/// and loCompareRDNAsStrings with loExactMatch picks one of four RDN comparison functions.
		/// </summary>
		private const short loExactMatch = 1;
		private const short loLookupAll = 2;
		private const short loCompareRDNAsStrings = 4;

		/// <summary>
		/// Values for DateLookupOptions. They are compared with ==, not masked, so only one applies
		/// at a time; any other value makes the date test pass.
		/// </summary>
		private const short dloNotStarted = 1;
		private const short dloExpiredSince = 2;
		private const short dloStartsWithin = 3;
		private const short dloExactDate = 4;
		private const short dloExpiresIn = 5;
		private const short dloStartedSince = 6;
		private const short dloExpired = 7;

		/// <summary>
		/// Bit in KeyUsageLookupOptions that selects all-requested-bits matching.
		/// </summary>
		private const short kuloExact = 1;

		/// <summary>
		/// Bits tested against cert.Extensions.Included to see whether an extension is present
		/// before its content is read.
		/// </summary>
		private const int ceAuthorityKeyIdentifier = 1;
		private const int ceSubjectKeyIdentifier = 2;
		private const int ceKeyUsage = 4;
		private const int ceSubjectAlternativeName = 64;

		/// <summary>
		/// Bits of the KeyUsage property, each paired with the flag of the same name on the
		/// certificate's key usage extension.
		/// </summary>
		private const int kuDigitalSignature = 1;
		private const int kuNonRepudiation = 2;
		private const int kuKeyEncipherment = 4;
		private const int kuDataEncipherment = 8;
		private const int kuKeyAgreement = 16;
		private const int kuKeyCertSign = 32;
		private const int kuCRLSign = 64;
		private const int kuEncipherOnly = 128;
		private const int kuDecipherOnly = 256;

		/// <summary>
		/// Initial value the constructor gives FPublicKeyHashAlgorithm; FCertificateHashAlgorithm
		/// gets no such default and stays 0 until assigned.
		/// </summary>
		private const int DefaultHashAlgorithm = 28929;

		private int FCriteria;
		/// <summary>
		/// Read only by FindNext, like the other lookup option fields; setting them does not reset
		/// the scan position.
		/// </summary>
		private short FOptions;
		private SBRDN.TElRelativeDistinguishedName FIssuerRDN;
		private SBRDN.TElRelativeDistinguishedName FSubjectRDN;
		private DateTime FValidFrom;
		private DateTime FValidTo;
		private int FPublicKeyAlgorithm;
		private int FSignatureAlgorithm;
		private int FPublicKeySizeMin;
		private int FPublicKeySizeMax;
		private byte[] FAuthorityKeyIdentifier;
		private byte[] FSubjectKeyIdentifier;
		private int FKeyUsage;
		private SBStringList.TElStringList FEmailAddresses;
		private byte[] FSerialNumber;
		private byte[] FPublicKeyHash;
		private int FPublicKeyHashAlgorithm;
		private byte[] FCertificateHash;
		private int FCertificateHashAlgorithm;
		private short FDateLookupOptions;
		private TSBKeySizeLookupOption FKeySizeLookupOption;
		private short FKeyUsageLookupOptions;
		private bool FDisposed;

		/// <summary>
		/// Index of the last certificate FindNext examined; -1 means the next search starts at
		/// index 0. Reset by the constructor and by setting Criteria.
		/// </summary>
		protected internal int FLastIndex;

		#region Methods
		#region protected internal virtual int FindNext(TElCustomCertStorage Storage)
		/// <summary>
		/// Returns the index of the next matching certificate after FLastIndex, or -1 once the end
		/// of the storage is reached. FLastIndex advances for every certificate examined, so after
		/// a hit the next call resumes just past it, and after -1 it stays at the last index until
		/// Criteria is set again. With Criteria 0 no test runs, partial stays false and -1 is
		/// returned.
		/// </summary>
		protected internal virtual int FindNext(TElCustomCertStorage Storage)
		{
			SBUtils.__Global.CheckLicenseKey();

			int start = FLastIndex + 1;
			int result = -1;

			while (start < Storage.Count)
			{
				TElX509Certificate cert = Storage[start];

				// Recorded before testing, so both a returned index and a skipped one move the
				// search forward.
				FLastIndex = start; 
				// matches holds the result of the latest test, and partial becomes true once any
				// enabled test has passed. Example: with Criteria = cloIssuer | cloSerialNumber
				// and no loLookupAll, a certificate whose issuer matches is returned even if its
				// serial does not; with loLookupAll, the serial mismatch reaches continue and the
				// certificate is skipped.
				bool matches = true;
				bool partial = false;
				start++;

				if ((FCriteria & cloIssuer) == cloIssuer)
				{
					if ((FOptions & loCompareRDNAsStrings) == loCompareRDNAsStrings)
					{
						if ((FOptions & loExactMatch) == loExactMatch)
							matches = SBRDN.__Global.CompareRDNAsStrings(FIssuerRDN, cert.IssuerRDN);
						else
							matches = SBRDN.__Global.NonstrictCompareRDNAsStrings(FIssuerRDN, cert.IssuerRDN);
					}
					else
					{
						if ((FOptions & loExactMatch) == loExactMatch)
							matches = SBRDN.__Global.CompareRDN(FIssuerRDN, cert.IssuerRDN);
						else
							matches = SBRDN.__Global.NonstrictCompareRDN(FIssuerRDN, cert.IssuerRDN);
					}
					
					// Under loLookupAll any failed test skips the certificate at once, and the
					// later tests for it never run.
					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloSubject) == cloSubject)
				{
					if ((FOptions & loCompareRDNAsStrings) == loCompareRDNAsStrings)
					{
						if ((FOptions & loExactMatch) == loExactMatch)
							matches = SBRDN.__Global.CompareRDNAsStrings(FSubjectRDN, cert.SubjectRDN);
						else
							matches = SBRDN.__Global.NonstrictCompareRDNAsStrings(FSubjectRDN, cert.SubjectRDN);
					}
					else
					{
						if ((FOptions & loExactMatch) == loExactMatch)
							matches = SBRDN.__Global.CompareRDN(FSubjectRDN, cert.SubjectRDN);
						else
							matches = SBRDN.__Global.NonstrictCompareRDN(FSubjectRDN, cert.SubjectRDN);
					}

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// Each option applies its own pair of comparisons between the certificate's dates
				// and ValidFrom/ValidTo, exactly as written, inclusive where >= or <= is used.
				// Example for dloExactDate: a certificate whose whole validity lies inside the
				// ValidFrom to ValidTo window matches, and one that ends after ValidTo does not.
				if ((FCriteria & cloValidityDates) == cloValidityDates)
				{
					if (FDateLookupOptions == dloNotStarted)
						matches = cert.ValidFrom > FValidFrom && cert.ValidTo > FValidFrom;
					
					else if (FDateLookupOptions == dloExpiresIn)
						matches = cert.ValidFrom <= FValidFrom && cert.ValidTo >= FValidFrom;
					
					else if (FDateLookupOptions == dloExpired)
						matches = cert.ValidFrom <= FValidFrom && cert.ValidTo >= FValidTo;
					
					else if (FDateLookupOptions == dloStartedSince)
						matches = cert.ValidFrom >= FValidFrom && cert.ValidTo >= FValidTo;
					
					else if (FDateLookupOptions == dloExactDate)
						matches = cert.ValidFrom >= FValidFrom && cert.ValidTo <= FValidTo;
					
					else if (FDateLookupOptions == dloStartsWithin)
						matches = cert.ValidTo <= FValidFrom || cert.ValidFrom >= FValidTo;
					
					else if (FDateLookupOptions == dloExpiredSince)
						matches = cert.ValidFrom >= FValidTo && cert.ValidTo >= FValidTo;
					
					else
						matches = true;


					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloPublicKeyAlgorithm) == cloPublicKeyAlgorithm)
				{
					matches = cert.PublicKeyAlgorithm == FPublicKeyAlgorithm;

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloSignatureAlgorithm) == cloSignatureAlgorithm)
				{
					matches = cert.SignatureAlgorithm == FSignatureAlgorithm;

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// ksloSmaller compares against PublicKeySizeMin and ksloGreater against
				// PublicKeySizeMax, all inclusively. Example with Min 1024 and Max 2048: a
				// 2048-bit key fails ksloSmaller, passes ksloGreater and passes ksloBetween. Any
				// other option fails the test.
				if ((FCriteria & cloPublicKeySize) == cloPublicKeySize)
				{
					if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloSmaller)
						matches = cert.GetPublicKeySize() <= FPublicKeySizeMin;

					else if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloGreater)
						matches = cert.GetPublicKeySize() >= FPublicKeySizeMax;

					else if (FKeySizeLookupOption == TSBKeySizeLookupOption.ksloBetween)
						matches = (cert.GetPublicKeySize() <= FPublicKeySizeMax) && (cert.GetPublicKeySize() >= FPublicKeySizeMin);

					else matches = false;

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloAuthorityKeyIdentifier) == cloAuthorityKeyIdentifier)
				{
					// The certificate must carry the extension; without it, && short-circuits and
					// CompareBufferType is never reached.
					matches = (cert.Extensions.Included & ceAuthorityKeyIdentifier) == ceAuthorityKeyIdentifier &&
						SBUtils.__Global.CompareBufferType(FAuthorityKeyIdentifier, cert.Extensions.AuthorityKeyIdentifier.KeyIdentifier);

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloSubjectKeyIdentifier) == cloSubjectKeyIdentifier)
				{
					// Same presence-then-compare rule as the authority key identifier test.
					matches = (cert.Extensions.Included & ceSubjectKeyIdentifier) == ceSubjectKeyIdentifier &&
						SBUtils.__Global.CompareBufferType(FSubjectKeyIdentifier, cert.Extensions.SubjectKeyIdentifier.KeyIdentifier);

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloKeyUsage) == cloKeyUsage)
				{
					// With kuloExact every usage bit set in KeyUsage must also be present in the
					// certificate. Otherwise any
					// single bit that is both requested and present is enough.
					if ((FKeyUsageLookupOptions & kuloExact) == kuloExact)
					{
						// With KeyUsage = 0 every term is true, so this branch passes for any
						// certificate that has the key usage extension.
						matches = (cert.Extensions.Included & ceKeyUsage) == ceKeyUsage &&					
							((FKeyUsage & kuDigitalSignature) != kuDigitalSignature || cert.Extensions.KeyUsage.DigitalSignature)
							&& ((FKeyUsage & kuNonRepudiation) != kuNonRepudiation || cert.Extensions.KeyUsage.NonRepudiation)
							&& ((FKeyUsage & kuKeyEncipherment) != kuKeyEncipherment || cert.Extensions.KeyUsage.KeyEncipherment)
							&& ((FKeyUsage & kuDataEncipherment) != kuDataEncipherment || cert.Extensions.KeyUsage.DataEncipherment)
							&& ((FKeyUsage & kuKeyAgreement) != kuKeyAgreement || cert.Extensions.KeyUsage.KeyAgreement)
							&& ((FKeyUsage & kuKeyCertSign) != kuKeyCertSign || cert.Extensions.KeyUsage.KeyCertSign)
							&& ((FKeyUsage & kuCRLSign) != kuCRLSign || cert.Extensions.KeyUsage.CRLSign)
							&& ((FKeyUsage & kuEncipherOnly) != kuEncipherOnly || cert.Extensions.KeyUsage.EncipherOnly)
							&& ((FKeyUsage & kuDecipherOnly) != kuDecipherOnly || cert.Extensions.KeyUsage.DecipherOnly);
					}
					else
					{
						// Example: KeyUsage = 5 (DigitalSignature | KeyEncipherment). A
						// certificate with only DigitalSignature passes this branch but fails the
						// exact branch above.
						matches = ((cert.Extensions.Included & ceKeyUsage) == ceKeyUsage &&					
							((FKeyUsage & kuDigitalSignature) == kuDigitalSignature && cert.Extensions.KeyUsage.DigitalSignature))
							|| (((FKeyUsage & kuNonRepudiation) == kuNonRepudiation && cert.Extensions.KeyUsage.NonRepudiation))
							|| ((FKeyUsage & kuKeyEncipherment) == kuKeyEncipherment && cert.Extensions.KeyUsage.KeyEncipherment)
							|| ((FKeyUsage & kuDataEncipherment) == kuDataEncipherment && cert.Extensions.KeyUsage.DataEncipherment)
							|| ((FKeyUsage & kuKeyAgreement) == kuKeyAgreement && cert.Extensions.KeyUsage.KeyAgreement)
							|| ((FKeyUsage & kuKeyCertSign) == kuKeyCertSign && cert.Extensions.KeyUsage.KeyCertSign)
							|| ((FKeyUsage & kuCRLSign) == kuCRLSign && cert.Extensions.KeyUsage.CRLSign)
							|| ((FKeyUsage & kuEncipherOnly) == kuEncipherOnly && cert.Extensions.KeyUsage.EncipherOnly)
							|| ((FKeyUsage & kuDecipherOnly) == kuDecipherOnly && cert.Extensions.KeyUsage.DecipherOnly);
					}

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// Addresses are first compared byte for byte with the subject's email RDN values.
				// Only if none matched are they compared with the RFC822 names in the subject
				// alternative name extension. An empty EmailAddresses list never matches.
				if ((FCriteria & cloEmail) == cloEmail)
				{
					matches = false;

					SBUtils.ArrayList list = new SBUtils.ArrayList();					
					cert.SubjectRDN.GetValuesByOID(SBUtils.__Global.SB_CERT_OID_EMAIL.Data, list);

					for (int  i = 0; i < list.Count; i++)
					{						
						for (int j = 0; j < FEmailAddresses.Count; j++)
						{
							if (SBUtils.__Global.CompareMem(SBUtils.__Global.BytesOfString(FEmailAddresses[j]), list[i] as byte[]))
							{
								matches = true;
								// Leaves only the inner loop; the outer loop keeps going, but
								// matches stays true.
								break;
							}
						}
					}

					// Checked only when the extension is present, since its Content is read next.
					if (!matches && ((cert.Extensions.Included & ceSubjectAlternativeName) == ceSubjectAlternativeName))
					{
						for (int i = 0; i < cert.Extensions.SubjectAlternativeName.Content.Count; i++)
						{
							if (cert.Extensions.SubjectAlternativeName.Content[i].RFC822Name != null && cert.Extensions.SubjectAlternativeName.Content[i].RFC822Name.Length > 0)
							{
								for (int j = 0; j < FEmailAddresses.Count; j++)
								{
									if (SBUtils.__Global.CompareStr(cert.Extensions.SubjectAlternativeName.Content[i].RFC822Name, FEmailAddresses[j]) == 0)
									{
										matches = true;
										break;
									}
								}

								if (matches)
									break;
							}
						}				
					}

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				if ((FCriteria & cloSerialNumber) == cloSerialNumber)
				{
					matches = SBX509.__Global.SerialNumberCorresponds(cert, FSerialNumber);

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// GetPublicKeyBlob is called twice: first with an empty buffer to obtain the
				// needed length in len, then with a buffer of that size to fill it. The blob is
				// hashed with PublicKeyHashAlgorithm and compared with PublicKeyHash.
				if ((FCriteria & cloPublicKeyHash) == cloPublicKeyHash)
				{
					byte[] pubKeyHash = SBUtils.__Global.EmptyBuffer;
					try
					{
						TElHashFunction hasher = new TElHashFunction(FPublicKeyHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
						try
						{
							int len = 0;
							cert.GetPublicKeyBlob(ref pubKeyHash, ref len);
							SBUtils.__Global.SetLength(ref pubKeyHash, len);
							cert.GetPublicKeyBlob(ref pubKeyHash, ref len);

							hasher.Update(pubKeyHash, 0, len);
							pubKeyHash = hasher.Finish();
						}
						finally
						{
							object __temp__object2 = hasher;
							// The hash object is freed whether or not hashing throws.
							SBUtils.__Global.FreeAndNil(ref __temp__object2);
							hasher = __temp__object2 as TElHashFunction;
						}
					}
					catch
					{
					}

					// Exceptions from hashing are swallowed above, so a failure does not stop the
					// search; the comparison then runs on the buffer as it was left at that point.
					matches = SBUtils.__Global.CompareContent(pubKeyHash, FPublicKeyHash);

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// Same two-pass pattern as the public key hash, applied to the certificate's
				// encoding from SaveToBuffer and hashed with CertificateHashAlgorithm.
				if ((FCriteria & cloCertificateHash) == cloCertificateHash)
				{
					byte[] certHash = SBUtils.__Global.EmptyBuffer;
					try
					{
						TElHashFunction hasher = new TElHashFunction(FCertificateHashAlgorithm, (SBCryptoProv.TElCustomCryptoProvider)null);
						try
						{
							int len = 0;
							cert.SaveToBuffer(ref certHash, ref len);
							SBUtils.__Global.SetLength(ref certHash, len);
							cert.SaveToBuffer(ref certHash, ref len);

							hasher.Update(certHash, 0, len);
							certHash = hasher.Finish();
						}
						finally
						{
							object __temp__object2 = hasher;
							SBUtils.__Global.FreeAndNil(ref __temp__object2);
							hasher = __temp__object2 as TElHashFunction;
						}
					}
					catch
					{
					}

					matches = SBUtils.__Global.CompareContent(certHash, FCertificateHash);

					if (!matches && ((FOptions & loLookupAll) == loLookupAll))
					{
						continue;
					}

					if (!partial)
						partial = matches;
				}

				// Reached only when no continue fired. start was already incremented, so start - 1
				// is the index just tested, which equals FLastIndex.
				if (partial)
				{
					result = start - 1;
					break;
				}
			}

			return result;
		}
		#endregion

		#region protected override void Dispose(bool Disposing)
		/// <summary>
		/// Frees the owned RDN objects and email list only on the first call, guarded by FDisposed;
		/// base.Dispose runs even if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						
						object __temp__object = FIssuerRDN;
						SBUtils.__Global.FreeAndNil(ref __temp__object);
						FIssuerRDN = __temp__object as SBRDN.TElRelativeDistinguishedName;
						
						__temp__object = FSubjectRDN;
						SBUtils.__Global.FreeAndNil(ref __temp__object);
						FSubjectRDN = __temp__object as SBRDN.TElRelativeDistinguishedName;
						
						__temp__object = FEmailAddresses;
						SBUtils.__Global.FreeAndNil(ref __temp__object);
						FEmailAddresses = __temp__object as SBStringList.TElStringList;
						
						GC.SuppressFinalize(this);
					}
 					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion

		#region protected void SetCriteria(int Value)
		/// <summary>
		/// Changing Criteria restarts the scan, so the new filter sees the storage from index 0.
		/// </summary>
		protected void SetCriteria(int Value)
		{
			FCriteria = Value;
			FLastIndex = -1;
		}
		#endregion

		#region public TElCertificateLookup(SBUtils.Component AOwner)
		/// <summary>
		/// Creates the RDN and email list objects that IssuerRDN, SubjectRDN and EmailAddresses
		/// expose. Those properties have no setter, so callers fill these objects in place.
		/// </summary>
		public TElCertificateLookup(SBUtils.Component AOwner)
		{
			FLastIndex = -1;
			FIssuerRDN = new SBRDN.TElRelativeDistinguishedName();
			FSubjectRDN = new SBRDN.TElRelativeDistinguishedName();
			FEmailAddresses = new SBStringList.TElStringList();
			FPublicKeyHashAlgorithm = DefaultHashAlgorithm;
			FDisposed = false;
		}
		#endregion
		#endregion

		#region Properties

		public int Criteria
		{
			get
			{
				return FCriteria;
			}
			set
			{
				SetCriteria(value);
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

		public SBRDN.TElRelativeDistinguishedName IssuerRDN
		{
			get
			{
				return FIssuerRDN;
			}
		}

		public SBRDN.TElRelativeDistinguishedName SubjectRDN
		{
			get
			{
				return FSubjectRDN;
			}
		}

		public DateTime ValidFrom
		{
			get
			{
				return FValidFrom;
			}
			set
			{
				FValidFrom = value;
			}
		}

		public DateTime ValidTo
		{
			get
			{
				return FValidTo;
			}
			set
			{
				FValidTo = value;
			}
		}		

		public int PublicKeyAlgorithm
		{
			get
			{
				return FPublicKeyAlgorithm;
			}
			set
			{
				FPublicKeyAlgorithm = value;
			}
		}

		public int SignatureAlgorithm
		{
			get
			{
				return FSignatureAlgorithm;
			}
			set
			{
				FSignatureAlgorithm = value;
			}
		}

		public int PublicKeySizeMin
		{
			get
			{
				return FPublicKeySizeMin;
			}
			set
			{
				FPublicKeySizeMin = value;
			}
		}

		public int PublicKeySizeMax
		{
			get
			{
				return FPublicKeySizeMax;
			}
			set
			{
				FPublicKeySizeMax = value;
			}
		}

		public byte[] AuthorityKeyIdentifier
		{
			get
			{
				return FAuthorityKeyIdentifier;
			}
			set
			{
				FAuthorityKeyIdentifier = value;
			}
		}

		public byte[] SubjectKeyIdentifier
		{
			get
			{
				return FSubjectKeyIdentifier;
			}
			set
			{
				FSubjectKeyIdentifier = value;
			}
		}

		public int KeyUsage
		{
			get
			{
				return FKeyUsage;
			}
			set
			{
				FKeyUsage = value;
			}
		}

		public SBStringList.TElStringList EmailAddresses
		{
			get
			{
				return FEmailAddresses;
			}		
		}

		public byte[] SerialNumber
		{
			get
			{
				return FSerialNumber;
			}
			set
			{
				FSerialNumber = value;
			}
		}

		public byte[] PublicKeyHash
		{
			get
			{
				return FPublicKeyHash;
			}
			set
			{
				FPublicKeyHash = value;
			}
		}

		public int PublicKeyHashAlgorithm
		{
			get
			{
				return FPublicKeyHashAlgorithm;
			}
			set
			{
				FPublicKeyHashAlgorithm = value;
			}
		}

		public byte[] CertificateHash
		{
			get
			{
				return FCertificateHash;
			}
			set
			{
				FCertificateHash = value;
			}
		}

		public int CertificateHashAlgorithm
		{
			get
			{
				return FCertificateHashAlgorithm;
			}
			set
			{
				FCertificateHashAlgorithm = value;
			}
		}

		public short DateLookupOptions
		{
			get
			{
				return FDateLookupOptions;
			}
			set
			{
				FDateLookupOptions = value;
			}
		}

		public TSBKeySizeLookupOption KeySizeLookupOption
		{
			get
			{
				return FKeySizeLookupOption;
			}
			set
			{
				FKeySizeLookupOption = value;
			}
		}

		public short  KeyUsageLookupOptions
		{
			get
			{
				return FKeyUsageLookupOptions;
			}
			set
			{
				FKeyUsageLookupOptions = value;
			}
		}
		#endregion
	}

	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElMemoryCertStorage : TElCustomCertStorage
	{
		[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBCustomCertStorage.TElCustomCertStorage.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();
	
			protected internal MetaClass()
			{
			}
			
			public static MetaClass Instance { get { return instance; } }
	
			public override Type ActualType { get { return typeof(SBCustomCertStorage.TElMemoryCertStorage); } }
			public Object @new() { return new SBCustomCertStorage.TElMemoryCertStorage(); }
			public Object @new(SBUtils.Component Owner) { return new SBCustomCertStorage.TElMemoryCertStorage(Owner); }
		}
	}

	public partial class TElMemoryCertStorage : SBCustomCertStorage.TElCustomCertStorage
	{
		#region Constructors
		/// <summary>
		/// Creates the list that holds this storage's certificate copies.
		/// </summary>
		public TElMemoryCertStorage(SBUtils.Component Owner) : base (Owner)
		{
			FCertificateList = new SBUtils.TSBDisposableObjectList();
		}
		#endregion


		#region Methods
		/// <summary>
		/// Returns the certificate at Index under the read lock, or null when Index is outside
		/// 0..Count-1. The object returned is the clone made by Add, not the caller's original.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public override TElX509Certificate GetCertificates(int Index)
		{
			SBUtils.__Global.CheckLicenseKey();

			FSharedResource.WaitToRead();
			try
			{
				if (Index < 0 || Index >= FCertificateList.Count)
					return null;

				return FCertificateList[ Index]as TElX509Certificate;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		#region protected override void Dispose(bool Disposing)
		/// <summary>
		/// Frees the certificate list once, guarded by FDisposed; base.Dispose always runs.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{						
						object __temp__object = FCertificateList;
						SBUtils.__Global.FreeAndNil(ref __temp__object);
						FCertificateList = __temp__object as SBUtils.TSBDisposableObjectList;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion
		#endregion

		#region Properties

		/// <summary>
		/// Reads the count without taking FSharedResource.
		/// </summary>
		protected override int GetCount()
		{
			return FCertificateList.Count;
		}

		/// <summary>
		/// Exposes the internal list itself, so changes made through it do not go through
		/// FSharedResource.
		/// </summary>
		public SBUtils.TSBDisposableObjectList CertificateList
		{
			get
			{
				return FCertificateList;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Runs base.Add first, then stores a new TElX509Certificate filled by Clone instead of the
		/// caller's object. CopyPrivateKey is passed to Clone. The write lock is held throughout
		/// and released even if base.Add or Clone throws, in which case nothing is added to the
		/// list.
		/// </summary>
		public override void Add(TElX509Certificate X509Certificate, [System.Runtime.InteropServices.DefaultParameterValue(true)]  bool CopyPrivateKey)
		{
			SBUtils.__Global.CheckLicenseKey();

			FSharedResource.WaitToWrite();
			try
			{
				base.Add(X509Certificate, CopyPrivateKey);
				TElX509Certificate cert = new TElX509Certificate((SBUtils.TSBComponentBase)null);
				X509Certificate.Clone(cert, CopyPrivateKey);
				
				if (FCryptoProviderManager != null)
					X509Certificate.CryptoProviderManager = FCryptoProviderManager;
				
				FCertificateList.Add(cert);
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Indices at or beyond Count are not removed, but FRebuildChains is set on every call.
		/// </summary>
		public override void Remove(int Index)
		{
			SBUtils.__Global.CheckLicenseKey();

			FSharedResource.WaitToWrite();
			try
			{
				if (Index < FCertificateList.Count)
					FCertificateList.RemoveAt(Index);
				FRebuildChains = true;
			}
			finally
			{
				FSharedResource.Done();
			}
		}
		#endregion

		public override TElCustomCertStorage.MetaClass GetMetaClass() { return TElMemoryCertStorage.MetaClass.Instance; }
	}

	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public partial class TElFileCertStorage : TElCustomCertStorage
	{
		/// <summary>
		/// Same factory pattern as the memory storage's MetaClass, here for TElFileCertStorage.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public class MetaClass : SBCustomCertStorage.TElCustomCertStorage.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();
	
			protected internal MetaClass()
			{
			}
			
			public static MetaClass Instance { get { return instance; } }
	
			public override Type ActualType { get { return typeof(SBCustomCertStorage.TElFileCertStorage); } }
			public Object @new() { return new SBCustomCertStorage.TElFileCertStorage(); }
			public Object @new(SBUtils.Component Owner) { return new SBCustomCertStorage.TElFileCertStorage(Owner); }
		}
	}

	public partial class TElFileCertStorage : SBCustomCertStorage.TElCustomCertStorage
	{
		/// <summary>
		/// Bit flags for SaveOptions: save on Dispose, save to the old file before FileName
		/// changes, and save after each Add, Remove or Clear.
		/// </summary>
		private const short csoSaveOnDispose = 1;
		private const short csoSaveOnFileNameChange = 2;
		private const short csoImmediate = 4;

		private string FFileName;
		/// <summary>
		/// True once the file has been read, or once the list was set up without reading it (empty
		/// storage, Clear); every lazy LoadFromFile call is guarded by it.
		/// </summary>
		private bool FLoaded;
		private TSBFileCertStorageAccessType FAccessType;
		private short FSaveOptions;

		#region Constructors
		/// <summary>
		/// Starts unloaded, with on-demand access and no save flags, so nothing is read until first
		/// access.
		/// </summary>
		public TElFileCertStorage(SBUtils.Component Owner) : base (Owner)
		{
			FCertificateList = new SBUtils.TSBDisposableObjectList();
			FLoaded = false;
			FAccessType = TSBFileCertStorageAccessType.csatOnDemand;
			FSaveOptions = 0;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Reads the whole file and parses it with LoadFromBufferPKCS7. Does nothing and leaves
		/// FLoaded false when FileName is null or empty. If opening or parsing throws, the
		/// exception propagates before FLoaded is set, so the next access tries again.
		/// </summary>
		protected void LoadFromFile()
		{
			if (string.IsNullOrEmpty(FFileName))
				return;

			if (!FLoaded)
			{
				Stream inStream = null;
				try
				{
					inStream = new FileStream(FFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
					int size = (int)inStream.Length;
					byte[] buffer = null;
					SBUtils.__Global.SetLength(ref buffer, size);
					inStream.Read(buffer, 0, size);
					LoadFromBufferPKCS7(buffer);
				}
				finally
				{
					if (inStream != null)
						inStream.Close();
				}
			}
			FLoaded = true;
		}

		/// <summary>
		/// Empties the list under the write lock by extracting its first entry until none remain.
		/// </summary>
		protected void InternalClear()
		{
			FSharedResource.WaitToWrite();
			try
			{
				while (FCertificateList.Count > 0)
				{
					object tempObject  = FCertificateList.Extract(FCertificateList[0]);
				}
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		/// <summary>
		/// Used when the named file does not exist: it empties the list, marks it loaded so later
		/// access does not try to read the file, and writes it out. Any failure is turned into
		/// EElCertStorageError.
		/// </summary>
		protected void CreateEmptyStorage()
		{
			InternalClear();
			try
			{
				FLoaded = true;
				SaveToFile(FFileName);
			}
			catch
			{
				throw new EElCertStorageError("Unable to mount file storage");
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// First access to Count triggers the lazy load.
		/// </summary>
		protected override int GetCount()
		{
			if (!FLoaded)
				LoadFromFile();
			return FCertificateList.Count;
		}

		public string FileName
		{
			get
			{
				return FFileName;
			}
			set
			{
				SetFileName(value);
			}
		}

		/// <summary>
		/// Acts only when the name actually changes. The old contents are saved before the list is
		/// cleared and the name replaced; saving afterwards would write to the new file. A missing
		/// file is created empty, which also marks the storage loaded, and with csatImmediate the
		/// file is then read at once. File.Exists is false for a null or empty name, so such a name
		/// leaves an empty storage and writes no file.
		/// </summary>
		protected void SetFileName(string FileName)
		{
			if (SBUtils.__Global.CompareStr(FileName, FFileName) != 0)
			{
				if (((FSaveOptions & csoSaveOnFileNameChange) == csoSaveOnFileNameChange) && (FFileName != null && FFileName.Length > 0))
					Save();
				InternalClear();
				FFileName = FileName;
				FLoaded = false;
 				if (!File.Exists(FileName))
					CreateEmptyStorage();
				if (FAccessType == TSBFileCertStorageAccessType.csatImmediate)
					Reload();
			}
		}

		public TSBFileCertStorageAccessType AccessType
		{
			get
			{			
				return FAccessType;
			}
			set
			{
				SetAccessType(value);
			}
		}

		/// <summary>
		/// Switching to csatImmediate loads the file right away if it has not been read yet;
		/// switching back to csatOnDemand keeps what is already loaded.
		/// </summary>
		protected void SetAccessType(TSBFileCertStorageAccessType Value)
		{
			if (FAccessType != Value)
			{
				FAccessType = Value;

				if (Value == TSBFileCertStorageAccessType.csatImmediate && !FLoaded)
					LoadFromFile();
			}
		}

		public short SaveOptions
		{
			get
			{			
				return FSaveOptions;
			}
			set
			{
				FSaveOptions = value;
			}
		}			
		#endregion

		#region Methods
		/// <summary>
		/// Lazy-loads before taking the read lock, then returns null for an Index at or past Count.
		/// </summary>
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public override TElX509Certificate GetCertificates(int Index)
		{
			if (!FLoaded)
				LoadFromFile();

			FSharedResource.WaitToRead();
			try
			{
				if (Index < FCertificateList.Count)
					return FCertificateList[ Index]as TElX509Certificate;
				else
					return null;
			}
			finally
			{
				FSharedResource.Done();
			}
		}

		#region protected override void Dispose(bool Disposing)
		/// <summary>
		/// With csoSaveOnDispose the file is written before the list is freed, also when Disposing
		/// is false. The list itself is freed under the write lock only when Disposing is true.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if ((FSaveOptions & csoSaveOnDispose) == csoSaveOnDispose)
						Save();

					if (Disposing)
					{
						FSharedResource.WaitToWrite();
						try
						{						
							object __temp__object = FCertificateList;
							SBUtils.__Global.FreeAndNil(ref __temp__object);
							FCertificateList = __temp__object as SBUtils.TSBDisposableObjectList;
						}
						finally
						{
							FSharedResource.Done();
						}
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion

		/// <summary>
		/// Reason is preset to 1 and the result to cvInvalid. These are returned unchanged when the
		/// file stays unloaded because FileName is empty; otherwise validation is delegated to the
		/// base class.
		/// </summary>
		public override TSBCertificateValidity Validate(TElX509Certificate Certificate, ref int Reason, bool CheckCACertDates, DateTime ValidityMoment)
		{
			SBUtils.__Global.CheckLicenseKey();

			TSBCertificateValidity result = TSBCertificateValidity.cvInvalid;
			Reason = 1;
			if (!FLoaded)
				LoadFromFile();
			if (!FLoaded)
				return result;
			return base.Validate(Certificate, ref Reason, CheckCACertDates, ValidityMoment);
		}

		/// <summary>
		/// Unlike the memory storage, base.Add and Clone run outside the lock, and only the list
		/// insertion is locked. With csoImmediate the whole storage is written to the file after
		/// each add.
		/// </summary>
		public override void Add(TElX509Certificate X509Certificate, [System.Runtime.InteropServices.DefaultParameterValue(true)]  bool CopyPrivateKey)
		{
			SBUtils.__Global.CheckLicenseKey();

			base.Add(X509Certificate, CopyPrivateKey);
			TElX509Certificate cert = new TElX509Certificate((SBUtils.TSBComponentBase)null);
			X509Certificate.Clone(cert, true);
			
			if (FCryptoProviderManager != null)
				X509Certificate.CryptoProviderManager = FCryptoProviderManager;
			
			FSharedResource.WaitToWrite();
			try
			{
				FCertificateList.Add(cert);
			}
			finally
			{
				FSharedResource.Done();
			}

			if ((FSaveOptions & csoImmediate) == csoImmediate)
				Save();
		}

		public override void Remove(int Index)
		{
			if (!FLoaded)
				LoadFromFile();		
			// The emptiness check runs under the read lock. The lock is then released and the
			// write lock taken, so the entry is checked again under the write lock before RemoveAt.
			FSharedResource.WaitToRead();
			if (Index < FCertificateList.Count && Index >= 0)
			{
				// Remembering the object lets the write-locked check detect that another thread
				// changed the list in between; if so, nothing is removed.
				object target = FCertificateList[Index];
				FSharedResource.Done();
				FSharedResource.WaitToWrite();
				try
				{
					if (Index < FCertificateList.Count && FCertificateList[Index] == target)
					{
						TElX509Certificate cert = FCertificateList[ Index]as TElX509Certificate;
						FCertificateList.RemoveAt(Index);
						FRebuildChains = true;
					}
				}
				finally
				{
					FSharedResource.Done();
				}

				// Reached whenever Index was in range at the first check, even if the entry was
				// gone by the time the write lock was held.
				if ((FSaveOptions & csoImmediate) == csoImmediate)
					Save();
			}
			else
				FSharedResource.Done();
		}

		/// <summary>
		/// FLoaded is set so that later reads do not reload the file's old contents into the
		/// cleared list. With csoImmediate the file is overwritten with an empty storage.
		/// </summary>
		public override void Clear()
		{
			InternalClear();
			FLoaded = true;
			if ((FSaveOptions & csoImmediate) == csoImmediate)
				Save();
		}

		/// <summary>
		/// SaveToBufferPKCS7 is called twice: with a zero-length buffer to learn the size in
		/// tempLength, then with a buffer of that size. The file is written only when the second
		/// call returns true. FileMode.Create replaces an existing file, and an empty FileName
		/// writes nothing.
		/// </summary>
		public void SaveToFile(string FileName)
		{
			if (string.IsNullOrEmpty(FileName))
				return;
			int tempLength = 0;
			byte[] buffer = null;
			SBUtils.__Global.SetLength(ref buffer, tempLength);
			SaveToBufferPKCS7(ref buffer, ref tempLength);
			SBUtils.__Global.SetLength(ref buffer, tempLength);
			if (SaveToBufferPKCS7(ref buffer, ref tempLength))
			{
				Stream outStream = null;
				try
				{
					SBUtils.__Global.SetLength(ref buffer, tempLength);
					outStream = new FileStream(FileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
					outStream.Write(buffer, 0, buffer != null ? buffer.Length : 0);
				}
				finally
				{
					if (outStream != null)
						outStream.Close();
				}
			}
		}

		/// <summary>
		/// Clearing and resetting FLoaded is needed because LoadFromFile skips reading while
		/// FLoaded is true. If the file cannot be read, the list is left empty and FLoaded false.
		/// </summary>
		public void Reload()
		{
			SBUtils.__Global.CheckLicenseKey();

			if (FLoaded)
			{
				InternalClear();
				FLoaded = false;
			}
			LoadFromFile();
		}

		/// <summary>
		/// Loads the file first when it has not been read, so the written file includes its earlier
		/// contents along with anything added since. If that load throws, FLoaded is forced true
		/// and the current list is written anyway. With an empty FileName, LoadFromFile leaves
		/// FLoaded false and nothing is written.
		/// </summary>
		public void Save()
		{
			try
			{
				if (!FLoaded)
					LoadFromFile();
			}
			catch
			{
				FLoaded = true;
			}
			if (FLoaded)
				SaveToFile(FFileName);
		}
		#endregion

		public override TElCustomCertStorage.MetaClass GetMetaClass() { return TElFileCertStorage.MetaClass.Instance; }
	}

	/// <summary>
	/// Exception raised by the storages, here when CreateEmptyStorage cannot write an empty file.
	/// Its constructors pass their arguments unchanged to EZalreNoError.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class EElCertStorageError : SBUtils.EZalreNoError
	{
		#region Constructors
		public EElCertStorageError(string Message) : base (Message)
		{
		}	

		public EElCertStorageError(string Message, int Code, 
			[DefaultParameterValue(0)]  int  Fake) : base (Message, Code, Fake)
		{
		}

		public EElCertStorageError(string Message, int Code, bool InsertCodeToErrorMessage, 
			[DefaultParameterValue(0)]  int Fake) : base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
		#endregion
	}

	/// <summary>
	/// Subclass of EElCertStorageError with the same three constructors.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class EElDuplicateCertError : SBCustomCertStorage.EElCertStorageError
	{
		#region Constructors
		public EElDuplicateCertError(string Message) : base (Message)
		{
		}	

		public EElDuplicateCertError(string Message, int Code, 
			[DefaultParameterValue(0)]  int Fake) : base (Message, Code, Fake)
		{
		}

		public EElDuplicateCertError(string Message, int Code, bool InsertCodeToErrorMessage, 
			[DefaultParameterValue(0)]  int Fake) : base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
		#endregion
	}
}
