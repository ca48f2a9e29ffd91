/*
 * Builds PKCS#7/S-MIME encrypted messages, either as enveloped data whose content key is passed to
 * each recipient certificate in CertStorage, or as encrypted data under a caller-supplied key.
 * Every public Encrypt overload follows the same order: reset FErrorInfo, check sizes and
 * recipients, fix the key and IV lengths in AdjustKeyAndIVLengths, fill them with random bytes,
 * set the algorithm identifier and its parameters, encrypt, then save. Buffer overloads encrypt in
 * memory with EncryptContent. Stream overloads attach a chunked encrypting stream that is read
 * while the message is saved. FAlgorithm and FBitsInKey are shared state and may be rewritten
 * during a call.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using SBMessages;

using SBX509;

using SBRandom;

using SBSymmetricCrypto;


using SBPKCS7;

using SBPKCS7Utils;


using SBUtils;
using SBCryptoProv;
using SBCustomCertStorage;
using SBCRL;
using SBCRLStorage;

namespace SBMessages
{
	
	/// <summary>
	/// The class represents SMIME/PKCS#7 message encryptor.
	/// Descends from TElMessageProcessor
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TElMessageEncryptor : TElMessageProcessor
	{
		/// <summary>
		/// Algorithm identifiers compared against FAlgorithm; RC2 and RC4 get their own key-length
		/// and parameter handling, and 3DES is the default.
		/// </summary>
		private const int SB_ALGORITHM_CNT_RC4 = 28673;
		private const int SB_ALGORITHM_CNT_3DES = 28675;
		private const int SB_ALGORITHM_CNT_RC2 = 28676;
		/// <summary>
		/// Result codes returned by the Encrypt overloads; zero is success and the overloads that
		/// take offsets test for it directly.
		/// </summary>
		private const int SB_MESSAGE_OK = 0;
		private const int SB_MESSAGE_ERROR_BUFFER_TOO_SMALL = 8196;
		private const int SB_MESSAGE_ERROR_NO_RECIPIENTS = 8199;
		private const int SB_MESSAGE_ERROR_BAD_NET_CRYPTO = 8200;
		private const int SB_MESSAGE_ERROR_NET_CRYPTO_FAILED = 8201;
		private const int SB_MESSAGE_ERROR_INVALID_KEY_LENGTH = 8202;
		private const int SB_MESSAGE_ERROR_CANNOT_CREATE_OUTPUT = 8213;

		/// <summary>
		/// Recipient certificates, stored by reference through SetCertStorage and never freed here;
		/// each one becomes one recipient entry in enveloped data.
		/// </summary>
		private TElCustomCertStorage FCertStorage;
		private int FAlgorithm;
		/// <summary>
		/// Requested key size in bits, used only for RC2 and RC4; AdjustKeyAndIVLengths clamps it
		/// and writes the corrected value back.
		/// </summary>
		private int FBitsInKey;
		private TElRandom FRandom;
		private bool FUseUndefSize;
		private bool FUseImplicitContentEncoding;
		/// <summary>
		/// Bit flags: bit 0 clear lets CalculateEstimatedSize replace the algorithm with
		/// ChooseEncryptionAlgorithm's pick, and bit 1 set makes the buffer-based enveloped Encrypt
		/// save only the EnvelopedData structure.
		/// </summary>
		private short FEncryptionOptions;
		private TElCustomCertStorage FOriginatorCertificates;
		private TElCustomCRLStorage FOriginatorCRLs;
		/// <summary>
		/// Owned by the encryptor, created in the constructor and freed in Dispose; its contents
		/// are copied into every enveloped message.
		/// </summary>
		private TElPKCS7Attributes FUnprotectedAttributes;
		
		/// <summary>
		/// Passes the reference through an object-typed temporary so FreeAndNil can take it by ref,
		/// then writes back whatever the temporary holds, cast to T.
		/// </summary>
		private static void FreeObject<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = Temp as T;
		}
		
		/// <summary>
		/// Keeps the lengths AdjustKeyAndIVLengths already set and refills both buffers with output
		/// of FRandom; a null buffer is treated as length zero.
		/// </summary>
		protected void GenerateContentKey(ref byte[] KeyBuffer, ref byte[] IVBuffer)
		{
			FRandom.Generate(ref KeyBuffer, KeyBuffer != null ? KeyBuffer.Length : 0);
			FRandom.Generate(ref IVBuffer, IVBuffer != null ? IVBuffer.Length : 0);
		}
		
		/// <summary>
		/// Encrypts the whole input in one call with PKCS5 padding. OutBuffer must already hold the
		/// padded result, and OutSize goes in as its capacity and comes back as the bytes written.
		/// Any exception, or a factory that yields no cipher, gives false instead of propagating.
		/// </summary>
		protected bool EncryptContent(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key, byte[] IV)
		{
			TElSymmetricCryptoFactory Factory;
			TElSymmetricCrypto Cipher;
			TElSymmetricKeyMaterial KeyMaterial;
			TSBSymmetricCryptoMode CipherMode;
			bool result = true;
			try
			{
				Factory =  new TElSymmetricCryptoFactory();
				try
				{
					Factory.CryptoProviderManager = FCryptoProviderManager;
					// RC4 is used in the factory's default mode; every other algorithm uses CBC,
					// which is why AdjustKeyAndIVLengths gives RC4 an empty IV.
					CipherMode =  (FAlgorithm != SB_ALGORITHM_CNT_RC4) 
						? SBSymmetricCrypto.TSBSymmetricCryptoMode.cmCBC
						: SBSymmetricCrypto.TSBSymmetricCryptoMode.cmDefault;
					Cipher = Factory.CreateInstance(FAlgorithm, CipherMode);
				}
				finally
				{
					// The factory is only needed to create the cipher, so it is freed before the
					// cipher runs.
					FreeObject(ref Factory);
				}

				if (Cipher != null)
				{
					try
					{
						KeyMaterial =  new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
						try
						{
							KeyMaterial.Key = Key;
							KeyMaterial.IV = IV;
							Cipher.KeyMaterial = KeyMaterial;
							Cipher.Padding = TSBSymmetricCipherPadding.cpPKCS5;
							// Progress events from the cipher are routed to this processor's
							// HandleProgress.
							Cipher.OnProgress += HandleProgress;
							Cipher.Encrypt(InBuffer, 0, (InBuffer!=null)?InBuffer.Length:0, ref OutBuffer, 0, ref OutSize);
						}
						finally
						{
							FreeObject(ref KeyMaterial);
						}
					}
					finally
					{
						FreeObject(ref Cipher);
					}
				}
				else
				{
					result = false;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// Builds the algorithm parameters for RC2 from KeyLen in bytes and the IV. A 4-byte key
		/// gets only the two-character header followed by the IV. Any other length looks up
		/// RC2KeyLength2Identifiers by the key size in bits (16 bytes gives index 128), appends the
		/// header and the IV, then prefixes a '0' character and the length of everything that
		/// follows as one character.
		/// </summary>
		protected byte[] FillRC2Params(int KeyLen, byte[] IV)
		{
			byte[] result;
			if (KeyLen == 4)
				result =  (byte[])((TBufferTypeConst) "\x0004\x0008" + IV);
			else
			{
				result =  (byte[])(TBufferTypeConst) ("\x0002\x0002\x0000" + (char) __Global.RC2KeyLength2Identifiers[KeyLen<<3]);
				result =  (byte[])(result + (TBufferTypeConst) "\x0004\x0008" + IV);
				result =  (byte[])((TBufferTypeConst) '0' + 
					(char) (result != null ? result.Length : 0) + result);
			}
			return result;
		}
		
		/// <summary>
		/// Returns version 2 as soon as any originator certificate, originator CRL or unprotected
		/// attribute is present, and version 0 otherwise.
		/// </summary>
		protected int GetAppropriateEnvDataVersion()
		{
			int result;
			if ((FOriginatorCertificates == null || FOriginatorCertificates.Count == 0)
				&& (FOriginatorCRLs == null || FOriginatorCRLs.Count == 0)
				&& FUnprotectedAttributes.Count == 0)
				result = 0;
			else
				result = 2;
			return result;
		}
		
		/// <summary>
		/// Ignores Algs and always picks 3DES with 168 bits; it is only reached from
		/// CalculateEstimatedSize when bit 0 of EncryptionOptions is clear.
		/// </summary>
		protected int ChooseEncryptionAlgorithm(TSBLongwordPair[][] Algs, ref int Bits)
		{
			int result = SB_ALGORITHM_CNT_3DES;
			Bits = 168;
			return result;
		}
		
		/// <summary>
		/// Frees only the random generator and the unprotected attributes; the certificate and CRL
		/// storages belong to the caller. FDisposed makes a second call skip straight past, and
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
						FreeObject(ref FRandom);
						FreeObject(ref FUnprotectedAttributes);
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Sizes Key and IV for FAlgorithm and returns false only when the factory has no default
		/// lengths for a non-RC algorithm. For RC2 and RC4 the bit count is clamped: above 255
		/// becomes 240, zero becomes 128, otherwise it is rounded down to a multiple of 8, so 100
		/// gives 96 bits and a 12-byte key. RC2 always gets an 8-byte IV and RC4 an empty one.
		/// </summary>
		protected bool AdjustKeyAndIVLengths(ref byte[] Key, ref byte[] IV)
		{
			TElSymmetricCryptoFactory Factory;
			int KeyLen = 0;
			int IVLen = 0;
			bool RetValue;
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
			{
				if (FBitsInKey > 255)
					FBitsInKey = 240;
				if (FBitsInKey == 0)
					FBitsInKey = 128;
				if (FBitsInKey % 8 != 0)
					FBitsInKey = (FBitsInKey / 8) * 8;
				SBUtils.__Global.SetLength(ref Key, FBitsInKey >> 3);
				SBUtils.__Global.SetLength(ref IV, 8);
				RetValue = true;
			}
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
				{
					if (FBitsInKey > 255)
						FBitsInKey = 240;
					if (FBitsInKey == 0)
						FBitsInKey = 128;
					if (FBitsInKey % 8 != 0)
						FBitsInKey = (FBitsInKey / 8) * 8;
					SBUtils.__Global.SetLength(ref Key, FBitsInKey >> 3);
					SBUtils.__Global.SetLength(ref IV, 0);
					RetValue = true;
				}
				else
				{
					// Other algorithms ignore FBitsInKey and take the factory's default key and
					// block lengths; both buffers are resized only on success.
					Factory =  new TElSymmetricCryptoFactory();
					try
					{
						Factory.CryptoProviderManager = FCryptoProviderManager;
						RetValue = Factory.GetDefaultKeyAndBlockLengths(FAlgorithm, ref KeyLen, ref IVLen);
					}
					finally
					{
						FreeObject(ref Factory);
					}
					if (RetValue)
					{
						SBUtils.__Global.SetLength(ref Key, KeyLen);
						SBUtils.__Global.SetLength(ref IV, IVLen);
					}
				}
			return RetValue;
		}
		
		/// <summary>
		/// Estimates the maximum encrypted message size.
		/// </summary>
		protected int CalculateEstimatedSize(int InSize)
		{
			// Adds up a size bound for the output. For each recipient it counts the value
			// GetRSAParams reports through Alg, the issuer OID, value and serial-number lengths
			// for each issuer RDN entry, and 20 bytes per entry. It then counts every originator
			// certificate and CRL plus 32 bytes each, every attribute and its values plus 16 bytes
			// per value and 16 per attribute, and finally InSize plus 512. For example, an
			// attribute with a 10-byte type and two 20-byte values adds 10+20+16+20+16+16 = 98.
			TElMessageEncryptor _this = this;
			int result;
			int i;
			int len;
			int Alg;
			int Bits = 0;
			byte[] tmpBuf = null;
			byte[] tmpBuf2 = null;
			byte[] crlBuf = null;
			byte[] oid;
			byte[] value;
			byte[] serial;
			byte[] attrBuf;
			
			result = 0;
			// Always passed empty, since ChooseEncryptionAlgorithm does not read it.
			TSBLongwordPair[][] algSet =  new TSBLongwordPair[0][];
			for (i = 0; i <= FCertStorage.Count - 1; i ++)
			{
				Alg = 0;
				len = 0;
				SBUtils.__Global.SetLength(ref tmpBuf, 0);
				SBUtils.__Global.SetLength(ref tmpBuf2, 0);
				FCertStorage[i].GetRSAParams(ref tmpBuf, ref Alg, ref tmpBuf2, ref len);
				result += Alg;
				for (int j = 0; j <= FCertStorage[i].IssuerRDN.Count - 1; j ++)
				{
					oid = FCertStorage[i].IssuerRDN.get_OIDs(j);
					value = FCertStorage[i].IssuerRDN[j];
					serial = FCertStorage[i].SerialNumber;
					result += (oid != null ? oid.Length : 0) 
						+ (value != null ? value.Length : 0) 
						+ (serial != null ? serial.Length : 0);
				}

				result += FCertStorage[i].IssuerRDN.Count * 20;
			}
			// This side effect is why the stream overload calls the method even though it discards
			// the result: the algorithm and bit count can change here, before
			// AdjustKeyAndIVLengths runs.
			if ((1 & _this.EncryptionOptions) == 0)
			{
				Alg = _this.ChooseEncryptionAlgorithm(algSet, ref Bits);
				FBitsInKey = Bits;
				FAlgorithm = Alg;
			}
			if (FOriginatorCertificates != null)
			{
				for (i = 0; i <= FOriginatorCertificates.Count - 1; i ++)
				{
					result += FOriginatorCertificates[i].CertificateSize;
					result += 32;
				}
			}
			if (FOriginatorCRLs != null)
			{
				for (i = 0; i <= FOriginatorCRLs.Count - 1; i ++)
				{
					len = 0;
					// Each CRL is serialized only to learn its length; crlBuf is reused across
					// iterations and discarded.
					FOriginatorCRLs[i].SaveToBuffer(ref crlBuf, ref len);
					result += len;
					result += 32;
				}
			}
			for (i = 0; i <= FUnprotectedAttributes.Count - 1; i ++)
			{
				attrBuf = FUnprotectedAttributes[i];
				result += (attrBuf != null ? attrBuf.Length : 0);
				for (int j = 0; j <= FUnprotectedAttributes.get_Values(i).Count - 1; j ++)
				{
					attrBuf = FUnprotectedAttributes.get_Values(i)[j] as byte[];
					result += (attrBuf != null ? attrBuf.Length : 0);
					result += 16;
				}
				result += 16;
			}
			result += InSize;
			result += 512;
			return result;
		}
		
		/// <summary>
		/// Writes the content-encryption parameters for the enveloped message. RC2 goes through
		/// FillRC2Params with the key length in bytes, RC4 gets a fixed two-byte value, and every
		/// other algorithm gets a one-character header, the IV length as one character, then the
		/// IV.
		/// </summary>
		protected void SetupAlgorithmParams(TElPKCS7EnvelopedData EnvData, byte[] Key, byte[] IV)
		{
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
				EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = 
					FillRC2Params(Key!=null?Key.Length:0, IV);
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
					EnvData.EncryptedContent.ContentEncryptionAlgorithmParams =
						SBUtils.__Global.BytesOfString("\x0005\x0000");
				else
					EnvData.EncryptedContent.ContentEncryptionAlgorithmParams = 
						(byte[])((TBufferTypeConst) '\x0004' + 
						(char) (IV != null ? IV.Length : 0) + IV);
		}
		
		/// <summary>
		/// Wraps Source in a stream that yields the encrypted bytes of SourceCount source bytes,
		/// with its progress forwarded through OnEncStreamProgress. The caller frees the returned
		/// stream.
		/// </summary>
		protected Stream CreateEncryptingStream(Stream Source, long SourceCount, byte[] Key, byte[] IV)
		{
			Stream result =  new TElChunkedEncryptingStream(Source, FAlgorithm, Key, IV, SourceCount, FCryptoProviderManager);
			(result as TElChunkedEncryptingStream).OnProgress += OnEncStreamProgress;
			return result;
		}
		
		protected void OnEncStreamProgress(object Sender, long Total, long Current, ref TSBBoolean Cancel)
		{
			// Cancel starts as false, so with no handler attached the encryption continues.
			Cancel = (TSBBoolean) false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
		}
		
		/// <summary>
		/// Stores the reference without copying, so later changes to the storage affect the next
		/// Encrypt call.
		/// </summary>
		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}
		
		protected void SetOriginatorCertificates(TElCustomCertStorage Value)
		{
			FOriginatorCertificates = Value;
		}
		
		protected void SetOriginatorCRLs(TElCustomCRLStorage Value)
		{
			FOriginatorCRLs = Value;
		}
		
		public TElMessageEncryptor(Component AOwner)
		{
			// Seeds FRandom with 44 bytes: the first 4 of the 8 bytes of the tick count as a
			// double, the 8 bytes of the current time as an OLE date, and 32 bytes from
			// RNGCryptoServiceProvider.
			TElMessageEncryptor _this = this;
			byte[] seedBuf = null;
			byte[] entropy = new byte[32];
			double Temp;
			double Now;
			
			FRandom =  new TElRandom();
			SBUtils.__Global.SetLength(ref seedBuf, 44);
			Temp = Environment.TickCount;
			Now = DateTime.Now.ToOADate();
			SBUtils.__Global.Move(BitConverter.GetBytes(Temp), 0, seedBuf, 0, 4);
			SBUtils.__Global.Move(BitConverter.GetBytes(Now), 0, seedBuf, 4, 8);
			new RNGCryptoServiceProvider().GetBytes(entropy);
			SBUtils.__Global.Move(entropy, 0, seedBuf, 12, 32);
			FRandom.Randomize(seedBuf);
			
			// Defaults: 3DES, EncryptionOptions 1 so CalculateEstimatedSize keeps the chosen
			// algorithm and the full message is saved, and no originator data.
			_this.Algorithm = SB_ALGORITHM_CNT_3DES;
			FUseUndefSize = true;
			FUseOAEP = false;
			FUseImplicitContentEncoding = false;
			FDisposed = false;
			FErrorInfo = "";
			FEncryptionOptions = 1;
			FOriginatorCertificates = null;
			FOriginatorCRLs = null;
			FUnprotectedAttributes =  new TElPKCS7Attributes();
		}
		
		/// <summary>
		/// Encrypts source data using public keys of suplied recipients.
		/// </summary>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
		{
			TElPKCS7Message EnvelopedData = null;
			TElPKCS7EnvelopedData PKCS7EnvData;
			TElPKCS7Recipient Recipient;
			byte[] Key = null;
			byte[] IV = null;
			byte[] Buffer = null;
			int i;
			int j;
			int EstSize;
			int BufSize;
			int result;
			
			SBUtils.__Global.CheckLicenseKey();
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			
			// Cleared on every call so it never describes an earlier call.
			FErrorInfo = "";
			if (FCertStorage == null || FCertStorage.Count <= 0)
			{
				result =  SB_MESSAGE_ERROR_NO_RECIPIENTS;
				return result;
			}
			try
			{
				// A call with OutSize too small returns BUFFER_TOO_SMALL with OutSize set to this
				// estimate, so callers can first pass 0 to learn the size and then call again.
				EstSize = CalculateEstimatedSize(InBuffer!=null?InBuffer.Length:0);
			}
			catch
			{
				OutSize = 0;
				result = SB_MESSAGE_ERROR_NET_CRYPTO_FAILED;
				return result;
			}
			
			if (EstSize > OutSize)
			{
				OutSize = EstSize;
				result =  SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
				return result;
			}
			EnvelopedData =  new TElPKCS7Message();
			EnvelopedData.UseUndefSize = FUseUndefSize;
			EnvelopedData.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			PKCS7EnvData = EnvelopedData.EnvelopedData;
			PKCS7EnvData.Version = GetAppropriateEnvDataVersion();
			if (!AdjustKeyAndIVLengths(ref Key, ref IV))
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				FreeObject(ref EnvelopedData);
				return result;
			}
			// One content key and IV are generated per call and shared by all recipients.
			GenerateContentKey(ref Key, ref IV);
			for (i = 0; i <= FCertStorage.Count - 1; i ++)
			{
				j = PKCS7EnvData.AddRecipient();
				Recipient = PKCS7EnvData[j];
				// A recipient that FillRecipient rejects is removed, and the remaining ones keep
				// going; only when none are left does the call fail with NO_RECIPIENTS.
				if (!FillRecipient(Recipient, FCertStorage[i], Key))
					PKCS7EnvData.RemoveRecipient(j);
			}
			
			if (PKCS7EnvData.RecipientCount == 0)
			{
				FreeObject(ref EnvelopedData);
				result =  SB_MESSAGE_ERROR_NO_RECIPIENTS;
				return result;
			}
			PKCS7EnvData.ContentEncryptionAlgorithm = FAlgorithm;
			PKCS7EnvData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			PKCS7EnvData.EncryptedContent.ContentEncryptionAlgorithm = 
				SBUtils.__Global.GetOIDByAlgorithm(FAlgorithm);
			PKCS7EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;
			SetupAlgorithmParams(PKCS7EnvData, Key, IV);
			// Leaves room for padding: input length plus twice the IV length, so 100 bytes with an
			// 8-byte IV allocates 116, and PKCS5 padding brings 100 up to 104. The buffer is then
			// trimmed to the size EncryptContent reports.
			BufSize = (InBuffer!=null ? InBuffer.Length : 0) + 2 * (IV != null ? IV.Length : 0);
			SBUtils.__Global.SetLength(ref Buffer, BufSize);
			if (!EncryptContent(InBuffer, ref Buffer, ref BufSize, Key, IV))
			{
				FreeObject(ref EnvelopedData);
				result =  SB_MESSAGE_ERROR_NET_CRYPTO_FAILED;
				return result;
			}
			SBUtils.__Global.SetLength(ref Buffer, BufSize);
			PKCS7EnvData.EncryptedContent.EncryptedContent = Buffer;
			if (FOriginatorCertificates != null)
			{
				for (i = 0; i <= FOriginatorCertificates.Count - 1; i ++)
				{
					PKCS7EnvData.OriginatorCertificates.Add(FOriginatorCertificates[i], false);
				}
			}
			if (FOriginatorCRLs != null)
			{
				for (i = 0; i <= FOriginatorCRLs.Count - 1; i ++)
				{
					PKCS7EnvData.OriginatorCRLs.Add(FOriginatorCRLs[i]);
				}
			}
			FUnprotectedAttributes.Copy(PKCS7EnvData.UnprotectedAttributes);
			result =  SB_MESSAGE_OK;
			// Bit 1 of EncryptionOptions selects between the full PKCS#7 message and just its
			// EnvelopedData part; both report a save failure as BUFFER_TOO_SMALL.
			if ((2 & EncryptionOptions) == 0)
			{
				if (!EnvelopedData.SaveToBuffer(ref OutBuffer, ref OutSize))
					result =  SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
			}
			else
			{
				if (!EnvelopedData.EnvelopedData.SaveToBuffer(ref OutBuffer, 0, ref OutSize))
					result =  SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
			}
			
			FreeObject(ref EnvelopedData);
			return result;
		}
		
		/// <summary>
		/// Encrypts source data with the specified key.
		/// </summary>
		public int Encrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
		{
			// Builds PKCS#7 encrypted data with a caller key and no recipients, always version 0.
			// The check against input length plus 400 replaces CalculateEstimatedSize, so the
			// algorithm selection in that method does not happen here.
			TElMessageEncryptor _this = this;
			TElPKCS7Message EncryptedData = null;
			TElPKCS7EncryptedData PKCS7EncData;
			int ContentLen;
			int Len;
			byte[] IV = null;
			byte[] PrivIV = null;
			byte[] tmpBuf = null;
			int result;
			
			SBUtils.__Global.CheckLicenseKey();
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			
			int KeyLen = (Key != null ? Key.Length : 0);
			FErrorInfo = "";
			ContentLen = 0;
			ContentLen += (InBuffer != null ? InBuffer.Length : 0);
			ContentLen += 400;
			if (ContentLen > OutSize)
			{
				OutSize = ContentLen;
				result =  SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
				return result;
			}
			EncryptedData =  new TElPKCS7Message();
			EncryptedData.UseUndefSize = FUseUndefSize;
			EncryptedData.ContentType = TSBPKCS7ContentType.ctEncryptedData;
			PKCS7EncData = EncryptedData.EncryptedData;
			PKCS7EncData.Version = 0;
			// IV receives the key-sized buffer and PrivIV the real IV, so Key must be exactly as
			// long as AdjustKeyAndIVLengths chose: with RC2 and 128 bits, a 16-byte key, and
			// anything else returns INVALID_KEY_LENGTH.
			if (!_this.AdjustKeyAndIVLengths(ref IV, ref PrivIV))
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				FreeObject(ref EncryptedData);
				return result;
			}
			if (KeyLen != (IV != null ? IV.Length : 0))
			{
				result =  SB_MESSAGE_ERROR_INVALID_KEY_LENGTH;
				FreeObject(ref EncryptedData);
				return result;
			}
			// Both buffers are filled with random bytes, then the key buffer is overwritten with
			// the caller's key, leaving only the IV random.
			GenerateContentKey(ref IV, ref PrivIV);
			SBUtils.__Global.Move(Key, 0, IV, 0, (IV != null ? IV.Length : 0));
			PKCS7EncData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithm = SBUtils.__Global.GetOIDByAlgorithm(FAlgorithm);
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
				PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
					FillRC2Params(IV!=null?IV.Length:0, PrivIV);
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
					PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
						SBUtils.__Global.BytesOfString("\x0005\x0000");
				else
					PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
						(byte[])((TBufferTypeConst) '\x0004' + (char) (PrivIV != null ? PrivIV.Length : 0) + 
						PrivIV);
			// Output room is input plus twice the IV length, as in the enveloped buffer overload,
			// and is trimmed to the actual encrypted size afterwards.
			Len = (InBuffer!=null ? InBuffer.Length : 0) + 2 * (PrivIV != null ? PrivIV.Length : 0);
			SBUtils.__Global.SetLength(ref tmpBuf, Len);
			if (!EncryptContent(InBuffer, ref tmpBuf, ref Len, IV, PrivIV))
			{
				FreeObject(ref EncryptedData);
				result =  SB_MESSAGE_ERROR_NET_CRYPTO_FAILED;
				return result;
			}
			SBUtils.__Global.SetLength(ref tmpBuf, Len);
			PKCS7EncData.EncryptedContent.EncryptedContent = tmpBuf;
			result =  SB_MESSAGE_OK;
			if (!EncryptedData.SaveToBuffer(ref OutBuffer, ref OutSize))
				result =  SB_MESSAGE_ERROR_BUFFER_TOO_SMALL;
			FreeObject(ref EncryptedData);
			return result;
		}
		
		/// <summary>
		/// Encrypts source data using public keys of suplied recipients.
		/// </summary>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex,
		                   ref int OutSize)
		{
			int result;
			// Copies InSize bytes starting at InStartIndex and hands them to the array overload
			// through a temporary output of OutSize bytes. Only on success is the result copied to
			// OutBuffer at OutStartIndex, so OutBuffer must have OutSize bytes free from that
			// index. On BUFFER_TOO_SMALL only OutSize changes.
			byte[] SrcBuffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] DestBuf = null;
			SBUtils.__Global.SetLength(ref DestBuf, OutSize);
			result = Encrypt(SrcBuffer, ref DestBuf, ref OutSize);
			if (result == 0)
				SBUtils.__Global.Move(DestBuf, 0, OutBuffer, OutStartIndex, OutSize);
			return result;
		}
		
		/// <summary>
		/// Encrypts source data with the specified key.
		/// </summary>
		public int Encrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex,
		                   ref int OutSize, byte[] Key)
		{
			int result;
			// Same slicing and copy-back as the overload above, delegating to the caller-key array
			// overload, so a wrong key length still yields INVALID_KEY_LENGTH with nothing copied.
			byte[] SrcBuffer = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
			byte[] DestBuf = null;
			SBUtils.__Global.SetLength(ref DestBuf, OutSize);
			result = Encrypt(SrcBuffer, ref DestBuf, ref OutSize, Key);
			if (result == 0)
				SBUtils.__Global.Move(DestBuf, 0, OutBuffer, OutStartIndex, OutSize);
			return result;
		}
		
		/// <summary>
		/// Encrypts sourse data using public keys of suplied recipients.
		/// </summary>
		public int Encrypt(Stream InStream, Stream OutStream, [DefaultParameterValue(0)] long InCount)
		{
			// Streaming form of the recipient encryption. No output size is checked, and
			// originator data is attached before the content. The content is not encrypted here:
			// it is read through the encrypting stream while SaveToStream writes the message.
			TElMessageEncryptor _this = this;
			TElPKCS7Message EnvelopedData = null;
			TElPKCS7EnvelopedData PKCS7EnvData;
			TElPKCS7Recipient Recipient;
			byte[] Key = null;
			byte[] IV = null;
			int i;
			int j;
			Stream EncryptingStream = null;
			int result;
			
			SBUtils.__Global.CheckLicenseKey();
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			
			FErrorInfo = "";
			if (FCertStorage == null || FCertStorage.Count <= 0)
			{
				result =  SB_MESSAGE_ERROR_NO_RECIPIENTS;
				return result;
			}
			try
			{
				// The size is not needed for streams; the call applies the algorithm choice when
				// bit 0 of EncryptionOptions is clear, and an exception from it ends the call with
				// NET_CRYPTO_FAILED.
				CalculateEstimatedSize(0);
			}
			catch
			{
				result = SB_MESSAGE_ERROR_NET_CRYPTO_FAILED;
				return result;
			}
			
			EnvelopedData =  new TElPKCS7Message();
			EnvelopedData.UseUndefSize = FUseUndefSize;
			EnvelopedData.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			PKCS7EnvData = EnvelopedData.EnvelopedData;
			PKCS7EnvData.Version = GetAppropriateEnvDataVersion();
			if (!AdjustKeyAndIVLengths(ref Key, ref IV))
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				FreeObject(ref EnvelopedData);
				return result;
			}
			GenerateContentKey(ref Key, ref IV);
			for (i = 0; i <= FCertStorage.Count - 1; i ++)
			{
				j = PKCS7EnvData.AddRecipient();
				Recipient = PKCS7EnvData[j];
				if (!FillRecipient(Recipient, FCertStorage[i], Key))
					PKCS7EnvData.RemoveRecipient(j);
			}
			
			if (PKCS7EnvData.RecipientCount == 0)
			{
				FreeObject(ref EnvelopedData);
				result =  SB_MESSAGE_ERROR_NO_RECIPIENTS;
				return result;
			}
			PKCS7EnvData.ContentEncryptionAlgorithm = FAlgorithm;
			PKCS7EnvData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			PKCS7EnvData.EncryptedContent.ContentEncryptionAlgorithm =
				SBUtils.__Global.GetOIDByAlgorithm(FAlgorithm);
			PKCS7EnvData.EncryptedContent.UseImplicitContentEncoding = UseImplicitContentEncoding;
			SetupAlgorithmParams(PKCS7EnvData, Key, IV);
			if (FOriginatorCertificates != null)
			{
				for (i = 0; i <= FOriginatorCertificates.Count - 1; i ++)
				{
					PKCS7EnvData.OriginatorCertificates.Add(FOriginatorCertificates[i], false);
				}
			}
			if (FOriginatorCRLs != null)
			{
				for (i = 0; i <= FOriginatorCRLs.Count - 1; i ++)
				{
					PKCS7EnvData.OriginatorCRLs.Add(FOriginatorCRLs[i]);
				}
			}
			FUnprotectedAttributes.Copy(PKCS7EnvData.UnprotectedAttributes);
			try
			{
				EncryptingStream = CreateEncryptingStream(InStream, InCount, Key, IV);
				if (EncryptingStream != null)
				{
					try
					{
						// The data source uses the encrypting stream's own Length, so the content
						// size comes from that stream and not from InCount directly.
						PKCS7EnvData.EncryptedContent.DataSource.Init(EncryptingStream, 0, EncryptingStream.Length);
						try
						{
							EnvelopedData.SaveToStream(OutStream);
							result =  SB_MESSAGE_OK;
						}
						catch
						{
							// Errors while writing the message map to CANNOT_CREATE_OUTPUT, while
							// errors creating or attaching the encrypting stream fall to the outer
							// catch as BAD_NET_CRYPTO.
							result =  SB_MESSAGE_ERROR_CANNOT_CREATE_OUTPUT;
						}
					}
					finally
					{
						FreeObject(ref EncryptingStream);
					}
				}
				else
				{
					result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				}
			}
			catch
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
			}
			FreeObject(ref EnvelopedData);
			return result;
		}
		
		public int Encrypt(Stream InStream, Stream OutStream, byte[] Key, [DefaultParameterValue(0)] long InCount)
		{
			// Streaming form of caller-key encryption, with the same key-length rule and IV
			// handling as the buffer version but no output size check. Encryption happens while
			// SaveToStream reads the encrypting stream.
			TElMessageEncryptor _this = this;
			TElPKCS7Message EncryptedData = null;
			TElPKCS7EncryptedData PKCS7EncData;
			byte[] IV = null;
			byte[] PrivIV = null;
			Stream EncryptingStream = null;
			int result;
			
			SBUtils.__Global.CheckLicenseKey();
			if (SBUtils.__Global.GetVersion() != 0 || SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName())
				System.Threading.Thread.Sleep(1500);
			
			int KeyLen = (Key != null ? Key.Length : 0);
			FErrorInfo = "";
			EncryptedData =  new TElPKCS7Message();
			EncryptedData.UseUndefSize = FUseUndefSize;
			EncryptedData.ContentType = TSBPKCS7ContentType.ctEncryptedData;
			PKCS7EncData = EncryptedData.EncryptedData;
			PKCS7EncData.Version = 0;
			if (!_this.AdjustKeyAndIVLengths(ref IV, ref PrivIV))
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				FreeObject(ref EncryptedData);
				return result;
			}
			if (KeyLen != (IV != null ? IV.Length : 0))
			{
				result =  SB_MESSAGE_ERROR_INVALID_KEY_LENGTH;
				FreeObject(ref EncryptedData);
				return result;
			}
			GenerateContentKey(ref IV, ref PrivIV);
			SBUtils.__Global.Move(Key, 0, IV, 0, (IV != null ? IV.Length : 0));
			PKCS7EncData.EncryptedContent.ContentType = (byte[])SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithm = 
				SBUtils.__Global.GetOIDByAlgorithm(FAlgorithm);
			if (FAlgorithm == SB_ALGORITHM_CNT_RC2)
				PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
					FillRC2Params(IV!=null?IV.Length:0, PrivIV);
			else
				if (FAlgorithm == SB_ALGORITHM_CNT_RC4)
					PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
						SBUtils.__Global.BytesOfString("\x0005\x0000");
				else
					PKCS7EncData.EncryptedContent.ContentEncryptionAlgorithmParams = 
						(byte[])((TBufferTypeConst) '\x0004' + 
						(char) (PrivIV != null ? PrivIV.Length : 0) + PrivIV);
			try
			{
				// IV holds the caller's key and PrivIV the random IV, matching the order
				// CreateEncryptingStream expects.
				EncryptingStream = CreateEncryptingStream(InStream, InCount, IV, PrivIV);
				if (EncryptingStream != null)
				{
					try
					{
						PKCS7EncData.EncryptedContent.DataSource.Init(EncryptingStream, 0, EncryptingStream.Length);
						try
						{
							EncryptedData.SaveToStream(OutStream);
							result =  SB_MESSAGE_OK;
						}
						catch
						{
							result =  SB_MESSAGE_ERROR_CANNOT_CREATE_OUTPUT;
						}
					}
					finally
					{
						FreeObject(ref EncryptingStream);
					}
				}
				else
				{
					result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
				}
			}
			catch
			{
				result =  SB_MESSAGE_ERROR_BAD_NET_CRYPTO;
			}
			FreeObject(ref EncryptedData);
			return result;
		}
		
		// PROPERTIES
		public TElCustomCertStorage CertStorage
		{
			get
			{ return FCertStorage; }
			set
			{TElMessageEncryptor _this = this;
				_this.SetCertStorage(value);
			}
		}
		
		
		/// <summary>
		/// Not validated when set; it is read by AdjustKeyAndIVLengths, the cipher factory and the
		/// OID lookup on the next Encrypt call.
		/// </summary>
		public int Algorithm
		{
			get
			{ return FAlgorithm; }
			set
			{ FAlgorithm = value; }
		}
		
		
		/// <summary>
		/// For RC2 and RC4 the next Encrypt call may replace this value with its clamped form, and
		/// CalculateEstimatedSize may replace it with 168 when bit 0 of EncryptionOptions is clear.
		/// </summary>
		public int BitsInKey
		{
			get
			{ return FBitsInKey; }
			set
			{ FBitsInKey = value; }
		}
		
		
		public bool UseUndefSize
		{
			get
			{ return FUseUndefSize; }
			set
			{ FUseUndefSize = value; }
		}
		
		
		public bool UseOAEP
		{
			get
			{ return FUseOAEP; }
			set
			{ FUseOAEP = value; }
		}
		
		
		public short EncryptionOptions
		{
			get
			{ return FEncryptionOptions; }
			set
			{ FEncryptionOptions = value; }
		}

		/// <summary>
		/// Specifies whether to use implicit content encoding or not.
		/// </summary>
		public bool UseImplicitContentEncoding
		{
			get
			{ return FUseImplicitContentEncoding; }
			set
			{ FUseImplicitContentEncoding = value; }
		}
		
		public TElCustomCertStorage OriginatorCertificates
		{
			get
			{ return FOriginatorCertificates; }
			set
			{TElMessageEncryptor _this = this;
				_this.SetOriginatorCertificates(value);
			}
		}
		
		public TElCustomCRLStorage OriginatorCRLs
		{
			get
			{ return FOriginatorCRLs; }
			set
			{TElMessageEncryptor _this = this;
				_this.SetOriginatorCRLs(value);
			}
		}
		
		/// <summary>
		/// Read-only: callers fill the instance the encryptor owns, and its contents are copied
		/// into each enveloped message and raise the version to 2 when not empty.
		/// </summary>
		public TElPKCS7Attributes UnprotectedAttributes
		{
			get
			{ return FUnprotectedAttributes; }
		}
	}
}
