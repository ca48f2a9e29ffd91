/*
 * Decrypts CMS (PKCS#7) messages into a byte buffer or a stream. There are two paths: enveloped
 * data, where the content key is recovered using a certificate with a private key from
 * CertStorage, and encrypted data, where the caller supplies the key. Each public Decrypt parses
 * the input into a TElPKCS7Message, resets the per-call results, checks the content type and
 * output capacity, and for enveloped data records recipient IDs and originator info before
 * searching the storage. All paths end in DecryptContent, which streams the encrypted parts
 * through a symmetric cipher. Results are int codes, with 0 meaning success; Algorithm, BitsInKey,
 * CertIDs and UsedCertificate describe the most recent call.
 */
using System;
using System.IO;
using System.Threading;
using SBUtils;
using SBPKCS7;
using SBPKCS7Utils;
using SBX509;
using SBSymmetricCrypto;
using SBCustomCertStorage;
using SBCRLStorage;
using SBCryptoProv;
	
namespace SBMessages
{
	/// <summary>
	/// The TElMessageDecryptor class is designed to decrypt any CMS message using the 
	/// provided certificates.
	/// </summary>
	public partial class TElMessageDecryptor : TElMessageProcessor
	{
		/// <summary>
		/// Certificates searched for a recipient match; enveloped-data decryption returns 0x2002
		/// while this is null. It is only referenced, never freed by Dispose.
		/// </summary>
		private TElCustomCertStorage FCertStorage;
		/// <summary>
		/// Set by DecryptContent from the content-encryption OID; holds 0xFFFF from the constructor
		/// until the first decryption reaches DecryptContent.
		/// </summary>
		private int FAlgorithm;
		/// <summary>
		/// Key length in bits, derived as bytes shifted left by 3, so a 16-byte key gives 128; it
		/// is 0 when Key is null, as when only key material was imported.
		/// </summary>
		private int FBitsInKey;
		/// <summary>
		/// Index into FCertStorage of the certificate that decrypted the last enveloped message;
		/// each Decrypt resets it to -1, and only a fully successful enveloped decryption sets it.
		/// </summary>
		private int FUsedCertificate;
		/// <summary>
		/// Deep copies of the recipient issuer IDs of the last enveloped message, built by
		/// ExtractRecipientIDs so they outlive the parsed message.
		/// </summary>
		private ArrayList FCertIDs;
		private TSBCertIDsEvent FOnCertIDs;
		/// <summary>
		/// Bit flags; only bit 1 is read, by the enveloped-data overloads, to parse input that
		/// lacks the outer ContentInfo.
		/// </summary>
		private short FDecryptionOptions;
		/// <summary>
		/// This and the next two fields are owned by the decryptor, cleared at the start of each
		/// Decrypt, filled by ExtractOtherInfo and freed in Dispose.
		/// </summary>
		private TElMemoryCertStorage FOriginatorCertificates;
		private TElMemoryCRLStorage FOriginatorCRLs;
		private TElPKCS7Attributes FUnprotectedAttributes;

		/// <summary>
		/// Decrypts enveloped content with the provided key.
		/// </summary>
		protected bool DecryptContent(TElPKCS7EncryptedContent Content, byte[] Key, 
			TElSymmetricKeyMaterial KeyMaterial, ref byte[] OutBuffer, ref int OutSize, Stream OutStream = null)
		{
			byte[] IV = null, Res = null, buf = null;
			int i, j;
			long ContentSize = 0;
			long ReadCount = 0, ReadNow = 0, WriteNow = 0;
			// Records whether the caller passed ready key material; if so its key and IV are used
			// as is and it is not freed here, otherwise a temporary one is built from Key and
			// freed in the inner finally.
			bool _this = KeyMaterial != null;
			bool Result = false;
			object Obj;
			TElSymmetricCrypto SymmetricCrypto;

			// In buffer mode the total ciphertext size is an upper bound on the plaintext, since
			// PKCS#5 unpadding only shrinks it. If it exceeds OutSize, the required size is
			// reported back and false is returned; for example, parts of 1000 and 24 bytes with
			// OutSize 1000 set OutSize to 1024.
			if (OutStream == null)
			{
				ContentSize = 0;
				for (i = 0; i <= (int)(Content.EncryptedContentPartCount - 1); i++)
				{
					ContentSize = ContentSize + Content[i].Size;
				}

				if (ContentSize > OutSize)
				{
					OutSize = (int)ContentSize;
					return false;
				}
			}
      
			// These are assigned before the cipher is created, so Algorithm and BitsInKey reflect
			// the content even when decryption later fails.
			FAlgorithm = SBUtils.__Global.GetAlgorithmByOID(Content.ContentEncryptionAlgorithm, false);
			FBitsInKey = (Key != null ? Key.Length : 0) << 3;

			try
			{
				TElSymmetricCryptoFactory Factory = new TElSymmetricCryptoFactory();
				try
				{
					Factory.CryptoProviderManager = FCryptoProviderManager;
					// CBC mode is requested for every algorithm except 0x7001, which gets the
					// default mode.
					SymmetricCrypto = Factory.CreateInstance(Content.ContentEncryptionAlgorithm,
						FAlgorithm != 0x7001 ? 
						TSBSymmetricCryptoMode.cmCBC : TSBSymmetricCryptoMode.cmDefault);
				}
				finally
				{
					// The factory is only needed to create the cipher and is freed whether or not
					// CreateInstance throws; if it returns null, Result stays false.
					Obj = Factory;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Factory = Obj as TElSymmetricCryptoFactory;
				}

				if (SymmetricCrypto != null)
				{
					try
					{
						// A temporary key material object is created only when none was supplied;
						// _this, captured beforehand, still tells the two cases apart.
						if (KeyMaterial == null)
							KeyMaterial = new TElSymmetricKeyMaterial((TElCustomCryptoProvider)null);
						try
						{
						if (!_this)
						{
							KeyMaterial.Key = Key;

							// For block ciphers, the IV is the last BlockSize bytes of the
							// algorithm parameters. With 18 bytes of parameters and a 16-byte
							// block, bytes 2 to 17 are copied; parameters that are missing or
							// shorter than one block make the method return false.
							if (FAlgorithm != 0x7001 && FAlgorithm != 0x7004)
							{
								// block ciphers take the IV from the tail of the algorithm parameters
								if ((Content.ContentEncryptionAlgorithmParams == null) || 
									(Content.ContentEncryptionAlgorithmParams.Length < SymmetricCrypto.BlockSize))
									return false;
								
								SBUtils.__Global.SetLength(ref IV, SymmetricCrypto.BlockSize);
								
								Array.Copy(Content.ContentEncryptionAlgorithmParams, 
									Content.ContentEncryptionAlgorithmParams.Length  - SymmetricCrypto.BlockSize,
									IV, 0, SymmetricCrypto.BlockSize);
							}
							else if (FAlgorithm == 0x7004)
							{
								// RC2
								if (!ExtractRC2KeyParameters(Content, Key, ref IV))
									return false;
							}
							else
							{
								// Algorithm 0x7001 gets an empty IV.
								SBUtils.__Global.SetLength(ref IV, 0);
							}

							KeyMaterial.IV = IV;
						}

						SymmetricCrypto.KeyMaterial = KeyMaterial;
						// With PKCS#5 padding, FinalizeDecryption strips the pad, so the final
						// output length can be less than the ciphertext length.
						SymmetricCrypto.Padding = TSBSymmetricCipherPadding.cpPKCS5;

						// Cipher progress is routed through DecryptProgressFunc to this
						// component's OnProgress handler.
						SymmetricCrypto.OnProgress += DecryptProgressFunc;

						SymmetricCrypto.InitializeDecryption();

						// Input is read in 32 KB chunks; buf is the same size and receives each
						// DecryptUpdate output, with j passed in as its capacity and returned as
						// the bytes produced.
						SBUtils.__Global.SetLength(ref Res, 32768);
						SBUtils.__Global.SetLength(ref buf, 32768);

						ReadCount = 0;
						WriteNow = 0;
						// The total is recomputed here because stream mode skips the earlier sum;
						// DoProgress uses it as the expected total.
						ContentSize = 0;
						for (i = 0; i <= (int)(Content.EncryptedContentPartCount - 1); i++)
						{
							ContentSize = ContentSize + Content[i].Size;
						}
						for (i = 0; i <= (int)(Content.EncryptedContentPartCount - 1); i++)
						{
							ReadNow = 0;
							while (ReadNow < Content[i].Size)
							{
								// Each part is read at offset ReadNow until its Size is consumed;
								// a 70000-byte part is read as 32768, 32768 and 4464 bytes.
								ReadCount = Content[i].Read(Res, 0, Res != null ? Res.Length : 0, ReadNow);
								ReadNow = ReadNow + ReadCount;
								j = buf != null ? buf.Length : 0;
								SymmetricCrypto.DecryptUpdate(Res, 0, (int)ReadCount, ref buf, 0, ref j);
								if (OutStream == null)
									SBUtils.__Global.Move(buf, 0, OutBuffer, (int)WriteNow, j);
								else
									OutStream.Write(buf, 0, j);

								WriteNow = WriteNow + j;
								// If progress reports cancellation, RaiseCancelledByUserError
								// throws; the outer catch turns this into a false result.
								if (!DoProgress(ContentSize, WriteNow))
									RaiseCancelledByUserError();
							}
						}
						// Finalization emits the last block after removing the padding; a padding
						// failure throws and also ends with false.
						j = buf != null ? buf.Length : 0;
						SymmetricCrypto.FinalizeDecryption(ref buf, 0, ref j);

						if (OutStream == null)
						{
							SBUtils.__Global.Move(buf, 0, OutBuffer, (int)WriteNow, j);
							// OutSize becomes the actual plaintext length: the sum of all update
							// outputs plus the final block.
							OutSize = (int)(WriteNow + j);
						}
						else
							OutStream.Write(buf, 0, j);

						Result = true;
						}
						finally
						{
							// Only key material created in this method is freed; caller-supplied
							// material stays with the caller.
							if (!_this)
							{
								Obj = KeyMaterial;
								SBUtils.__Global.FreeAndNil(ref Obj);
								KeyMaterial = Obj as TElSymmetricKeyMaterial;
							}
						}
					}
					finally
					{
						Obj = SymmetricCrypto;
						SBUtils.__Global.FreeAndNil(ref Obj);
						SymmetricCrypto = Obj as TElSymmetricCrypto;
					}
				}
			}
			catch { }

			return Result;
		}
		
		/// <summary>
		/// Looks up the RC2 key length table by one identifier byte: the last byte when Id has
		/// several, the only byte when it has one, and index 0 when Id is null or empty. For
		/// example, Id {0x02, 0x01, 0x3A} uses index 0x3A.
		/// </summary>
		protected uint GetRC2KeyLengthByIdentifier(byte[] Id)
		{
			if (Id != null && Id.Length > 1)
				return __Global.RC2Identifiers2KeyLength[Id[Id.Length - 1]];
			else if (Id != null && Id.Length == 1)
				return __Global.RC2Identifiers2KeyLength[Id[0]];
			else
				return __Global.RC2Identifiers2KeyLength[0];
		}
		
		/// <summary>
		/// Stores the reference only; the decryptor does not take ownership, and Dispose leaves it
		/// alone.
		/// </summary>
		protected void SetCertStorage(TElCustomCertStorage Value)
		{
			FCertStorage = Value;
		}

		/// <summary>
		/// Clears the certificates information.
		/// </summary>
		protected void ClearCertIDs()
		{
			FCertIDs.Clear();
		}

		/// <summary>
		/// Looks for a certificate with a private key that matches one of the message recipients,
		/// starting at the given certificate index.
		/// </summary>
		protected TElX509Certificate FindRecipientCertificate(TElPKCS7Message Msg, ref TElPKCS7Recipient Recipient, ref int CertIndex)
		{
			// Recipients are tried in message order; for each one, storage entries are scanned
			// upward from CertIndex. The first certificate that has a private key and matches the
			// recipient's issuer is returned, with Recipient and CertIndex updated so the caller
			// can resume after it; if none matches, null is returned and the out parameters are
			// left unchanged.
			TElX509Certificate Result = null;

			for (int i = 0; i <= (int)(Msg.EnvelopedData.RecipientCount - 1); i++)
			{
				for (int j = CertIndex; j <= (int)(FCertStorage.Count - 1); j++)
				{
					if (FCertStorage[j].PrivateKeyExists && __Global.CertCorrespondsToIssuer(FCertStorage[j], Msg.EnvelopedData[i].Issuer))
					{
						Result = FCertStorage[j];
						Recipient = Msg.EnvelopedData[i];
						CertIndex = j;
						return Result;
					}
				}
			}

			return Result;
		}

        /// <summary>
        /// Extracts the enveloped data recipients' information.
        /// </summary>
        protected void ExtractRecipientIDs(TElPKCS7Message Msg)
        {
            // Each call replaces the previous message's IDs.
            ClearCertIDs();

            for (int i = 0; i <= (int)(Msg.EnvelopedData.RecipientCount - 1); i++)
            {
                // The issuer name components are cloned because the parsed message is freed before
                // Decrypt returns, while CertIDs must stay readable afterwards.
                TElPKCS7FakedIssuer Issuer = new TElPKCS7FakedIssuer();
                Issuer.SerialNumber = Msg.EnvelopedData[i].Issuer.SerialNumber;

                // Count is set first so every index used by the setters below exists.
                Issuer.Issuer.Count = Msg.EnvelopedData[i].Issuer.Issuer.Count;
                for (int j = 0; j <= (int)(Msg.EnvelopedData[i].Issuer.Issuer.Count - 1); j++)
                {
                    Issuer.Issuer.set_OIDs(j, SBUtils.__Global.CloneBuffer(Msg.EnvelopedData[i].Issuer.Issuer.get_OIDs(j)));
                    Issuer.Issuer[j] = SBUtils.__Global.CloneBuffer(Msg.EnvelopedData[i].Issuer.Issuer[j]);
                    Issuer.Issuer.set_Tags(j, Msg.EnvelopedData[i].Issuer.Issuer.get_Tags(j));
                    Issuer.Issuer.set_Groups(j, Msg.EnvelopedData[i].Issuer.Issuer.get_Groups(j));
                }
                FCertIDs.Add(Issuer);
            }

            // The event fires after the IDs are collected but before Decrypt checks CertStorage
            // for null, so a handler can inspect the recipients and still supply a storage.
            if (FOnCertIDs != null)
                FOnCertIDs(this, FCertIDs);
        }

		/// <summary>
		/// Extracts the message's certificates and CRLs, if any.
		/// </summary>
		protected void ExtractOtherInfo(TElPKCS7Message Msg)
		{
			// Entries are appended, so callers must clear these collections first, as every
			// Decrypt does.
			for (int i = 0; i <= (int)(Msg.EnvelopedData.OriginatorCertificates.Count - 1); i++)
			{
				FOriginatorCertificates.Add(Msg.EnvelopedData.OriginatorCertificates[i], true);
			}

			for (int i = 0; i <= (int)(Msg.EnvelopedData.OriginatorCRLs.Count - 1); i++)
			{
				FOriginatorCRLs.Add(Msg.EnvelopedData.OriginatorCRLs[i]);
			}

			// The unprotected attributes are copied into the decryptor's own object so they remain
			// available after the message is freed.
			Msg.EnvelopedData.UnprotectedAttributes.Copy(FUnprotectedAttributes);
		}

		protected void DecryptProgressFunc(object Sender, long Total, long Current, ref TSBBoolean Cancel)
		{
			// Cancel defaults to false, so decryption continues when no OnProgress handler is
			// attached; a handler may set it to true to stop.
			Cancel = (TSBBoolean)false;
			if (FOnProgress != null)
				FOnProgress(this, Total, Current, ref Cancel);
		}

		protected int GetCertIDCount()
		{
			return FCertIDs.Count;
		}
		protected int GetUsedCertificate()
		{
			return FUsedCertificate;
		}

		/// <summary>
		/// Retrieves the certificate issuer with the provided index. 
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
		public TElPKCS7Issuer GetCertIDs(int Index)
		{
			// Out-of-range indexes return null instead of throwing.
			if ((Index >= 0) & (Index < FCertIDs.Count))
				return FCertIDs[Index] as TElPKCS7Issuer;
			else
				return null;
		}

		/// <summary>
		/// Clears the component.
		/// </summary>
		override protected void Dispose(bool Disposing)
		{
			// FDisposed makes repeated Dispose calls free the owned objects only once;
			// base.Dispose runs in finally so the base cleanup happens even if freeing throws.
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						// Only the objects the constructor created are freed; CertStorage belongs
						// to the caller.
						ClearCertIDs();
						object Obj = FOriginatorCertificates;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FOriginatorCertificates = Obj as TElMemoryCertStorage;
						Obj = FOriginatorCRLs;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FOriginatorCRLs = Obj as TElMemoryCRLStorage;
						Obj = FUnprotectedAttributes;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FUnprotectedAttributes = Obj as TElPKCS7Attributes;
						Obj = FCertIDs;
						SBUtils.__Global.FreeAndNil(ref Obj);
						FCertIDs = Obj as ArrayList;
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElMessageDecryptor(Component AOwner) 
		{
			// Algorithm reports 0xFFFF until a decryption reaches DecryptContent.
			FAlgorithm = 0xFFFF;
			FCertIDs = new ArrayList();

			FDisposed = false;
			FErrorInfo = "";
			FDecryptionOptions = 0;

			FOriginatorCertificates = new TElMemoryCertStorage((Component)null);
			FOriginatorCRLs = new TElMemoryCRLStorage();
			FUnprotectedAttributes = new TElPKCS7Attributes();
		}

		/// <summary>
		/// Decrypts a message.
		/// </summary>
		/// <param name="InBuffer">Input message.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Size of the output buffer.</param>
        public int Decrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize)
        {
            SBUtils.__Global.CheckLicenseKey();

            #pragma warning disable 162
            if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
            {
                Thread.Sleep(1500);
            }
            #pragma warning restore 162

			TElPKCS7Message Msg = new TElPKCS7Message();
            int result;
			object Obj;

			// Per-call results are reset first, so a failed call never leaves the previous
			// message's used certificate, originator data or attributes in place.
			FUsedCertificate = -1;

			TElX509Certificate Cert;
			TElPKCS7Recipient Recipient;
            Recipient = null;
			int i, j, CertIndex = -1;
			byte[] Key = null;
			FErrorInfo = "";
			TElSymmetricKeyMaterial KeyMaterial = null;
			FOriginatorCertificates.Clear();
			FOriginatorCRLs.Clear();
			FUnprotectedAttributes.Count = 0;

            // With bit 1 set, the message is parsed as bare enveloped data, so the content type is
            // preset before loading.
            if ((1 & DecryptionOptions) == 1)
			{
				Msg.NoOuterContentInfo = true;
				Msg.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			}

			// Any parse error maps to 0x2006; a content type other than enveloped data maps to
			// 0x2001.
			result = Msg.LoadFromBuffer(InBuffer);
			if (result != 0)
			{
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return 0x2006;
			}

			if (Msg.ContentType != TSBPKCS7ContentType.ctEnvelopedData)
			{
				result = 0x2001;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			// This capacity check compares OutSize with the whole input length. For example, a
			// 5000-byte message with OutSize 4096 sets OutSize to 5000 and returns 0x2004 before
			// any key work.
			if (OutSize < (InBuffer != null ? InBuffer.Length : 0))
            {
                OutSize = InBuffer != null ? InBuffer.Length : 0;
				result = 0x2004;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
            }

			// IDs and originator info are extracted before the storage check, so CertIDs and
			// OriginatorCertificates are filled even when 0x2002 is returned for a missing
			// storage.
			ExtractRecipientIDs(Msg);
			ExtractOtherInfo(Msg);

			if (FCertStorage == null)
			{
				result = 0x2002;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}
                
			// j stays -1 until a content key is obtained; CertIndex is the lower bound for the
			// next certificate search.
			CertIndex = 0;
			j = -1;
			bool ALookForMore;
			do
			{
				// When no remaining certificate matches any recipient, the result is 0x2002.
				Cert = FindRecipientCertificate(Msg, ref Recipient, ref CertIndex);
				if (Cert == null)
				{
					result = 0x2002;
					Obj = Msg;
					SBUtils.__Global.FreeAndNil(ref Obj);
					return result;
				}

				// The output must also hold the full encrypted content; on a shortfall, OutSize
				// receives the content length and 0x2004 is returned.
				i = OutSize;
				byte[] EncryptedContent = Msg.EnvelopedData.EncryptedContent.EncryptedContent;
				if (i < (EncryptedContent != null ? EncryptedContent.Length : 0))
				{
					OutSize = EncryptedContent != null ? EncryptedContent.Length : 0;
					result = 0x2004;
					Obj = Msg;
					SBUtils.__Global.FreeAndNil(ref Obj);
					return result;
				}

				// DecryptKey is tried first, filling Key; otherwise ImportEncryptedSymmetricKey
				// fills KeyMaterial. If both fail, the search resumes after the current
				// certificate.
				if (DecryptKey(Cert, Recipient, ref Key))
					j = 0;
				else
				{
					if (ImportEncryptedSymmetricKey(Cert, Recipient, Msg, ref KeyMaterial))
						j = 0;
					else
						CertIndex = CertIndex + 1;
				}
				// The loop stops on success or once CertIndex passes the end of the storage; in
				// the second case j is still -1 and the result is 0x2003.
				ALookForMore = (j != 0) && (CertIndex < FCertStorage.Count);
			} while (ALookForMore);

			if (j != 0)
			{
				result = 0x2003;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			// Exactly one of Key or KeyMaterial carries the content key, depending on which branch
			// above succeeded; a failure inside DecryptContent maps to 0x2005.
			if (DecryptContent(Msg.EnvelopedData.EncryptedContent, Key, KeyMaterial, ref OutBuffer, ref OutSize))
				j = 0;
			else
				j = 0x2005;
			
			// Imported key material is freed here because DecryptContent does not free material it
			// was given.
			if (KeyMaterial != null)
			{
				Obj = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
				KeyMaterial = Obj as TElSymmetricKeyMaterial;
			}

			if (j != 0)
				result = 0x2005;
			else
				result = 0;

			Obj = Msg;
			SBUtils.__Global.FreeAndNil(ref Obj);
			if (result == 0)
				FUsedCertificate = CertIndex;
			return result;
        }

        /// <summary>
        /// Decrypts a message.
        /// </summary>
        /// <param name="InBuffer">Input message.</param>
        /// <param name="InStartIndex">Start position in the input buffer.</param>
        /// <param name="InSize">Size of data to decrypt.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutStartIndex">Start position in the output buffer.</param>
        /// <param name="OutSize">Size of the output buffer.</param>
        public int Decrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize)
        {
            int result;
            byte[] buf;
            // The input slice is copied and decrypted into a temporary buffer of OutSize bytes;
            // only on success are OutSize bytes copied to OutBuffer at OutStartIndex, which
            // therefore needs that much room. On 0x2004, OutSize holds the required size.
            buf = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
            byte[] outBuf = null;
            SBUtils.__Global.SetLength(ref outBuf, OutSize);

            result = Decrypt(buf, ref outBuf, ref OutSize);
            if (result == 0)
                SBUtils.__Global.Move(outBuf, 0, OutBuffer, OutStartIndex, OutSize);
            return result;
        }

        /// <summary>
        /// Decrypts a message using external key.
        /// </summary>
        /// <param name="Key">External key.</param>
        /// <param name="InBuffer">Input message.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutSize">Size of the output buffer.</param>
        public int Decrypt(byte[] InBuffer, ref byte[] OutBuffer, ref int OutSize, byte[] Key)
        {
            SBUtils.__Global.CheckLicenseKey();

            #pragma warning disable 162
            if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
            {
                Thread.Sleep(1500);
            }
            #pragma warning restore 162

			TElPKCS7Message Msg;
            int result;
            int KeyLen = Key != null ? Key.Length : 0;
			byte[] KeyBuf = null;
			object Obj;

            Msg = new TElPKCS7Message();
            FUsedCertificate = -1;
            FErrorInfo = "";
            FOriginatorCertificates.Clear();
            FOriginatorCRLs.Clear();
            FUnprotectedAttributes.Count = 0;
            result = Msg.LoadFromBuffer(InBuffer);
            if (result != 0)
            {
                Obj = Msg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                return 0x2006;
            }

            // This overload only accepts encrypted data, which has no recipients;
            // DecryptionOptions is not consulted.
            if (Msg.ContentType != TSBPKCS7ContentType.ctEncryptedData)
            {
                result = 0x2001;
                Obj = Msg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                return result;
            }

            if (OutSize < (InBuffer != null ? InBuffer.Length : 0))
            {
                OutSize = InBuffer != null ? InBuffer.Length : 0;
                result = 0x2004;
                Obj = Msg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                return result;
            }

            // Clearing the IDs leaves CertIDCount at 0, so no IDs from an earlier enveloped
            // message linger.
            ClearCertIDs();

            // Encrypted data with a version above 2 is rejected as a format error (0x2006), and
            // inner content other than the PKCS#7 data type is rejected with 0x2001.
            if (Msg.EncryptedData.Version > 2)
            {
                result = 0x2006;
                Obj = Msg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                return result;
            }

            if (!SBUtils.__Global.CompareContent(Msg.EncryptedData.EncryptedContent.ContentType, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
            {
                result = 0x2001;
                Obj = Msg;
                SBUtils.__Global.FreeAndNil(ref Obj);
                return result;
            }
            
            // The caller's key is copied into a private buffer of the same length before it is
            // passed on.
            SBUtils.__Global.SetLength(ref KeyBuf, KeyLen);

            SBUtils.__Global.Move(Key, 0, KeyBuf, 0, KeyBuf != null ? KeyBuf.Length : 0);
            
            // With null key material, DecryptContent builds its own key and IV from KeyBuf and the
            // algorithm parameters.
            if (DecryptContent(Msg.EncryptedData.EncryptedContent, KeyBuf, null, ref OutBuffer, ref OutSize))
                result = 0;
            else
                result = 0x2005;

            Obj = Msg;
            SBUtils.__Global.FreeAndNil(ref Obj);
            return result;
        }

        /// <summary>
        /// Decrypts a message using external key.
        /// </summary>
        /// <param name="Key">External key.</param>
        /// <param name="InBuffer">Input message.</param>
        /// <param name="InStartIndex">Start position in the input buffer.</param>
        /// <param name="InSize">Size of data to decrypt.</param>
        /// <param name="OutBuffer">Output buffer.</param>
        /// <param name="OutStartIndex">Start position in the output buffer.</param>
        /// <param name="OutSize">Size of the output buffer.</param>
        public int Decrypt(byte[] InBuffer, int InStartIndex, int InSize, byte[] OutBuffer, int OutStartIndex, ref int OutSize, byte[] Key)
        {
            int result;
            byte[] buf;
            // Same slicing as the other offset overload, but the key is passed through to the
            // external-key buffer decryptor.
            buf = SBUtils.__Global.CloneBuffer(InBuffer, InStartIndex, InSize);
            byte[] outBuf = null;
            SBUtils.__Global.SetLength(ref outBuf, OutSize);

            result = Decrypt(buf, ref outBuf, ref OutSize, Key);
            if (result == 0)
                SBUtils.__Global.Move(outBuf, 0, OutBuffer, OutStartIndex, OutSize);
            return result;
        }

		/// <summary>
		/// Decrypts a message.
		/// </summary>
		/// <param name="InStream">Input stream.</param>
		/// <param name="OutStream">Output stream.</param>
		/// <param name="InCount">Number of bytes of input stream to process.</param>
		public int Decrypt(Stream InStream, Stream OutStream, long InCount=0)
		{
			SBUtils.__Global.CheckLicenseKey();

			#pragma warning disable 162
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				Thread.Sleep(1500);
			}
			#pragma warning restore 162

			TElPKCS7Message Msg = new TElPKCS7Message();
			int result;
			object Obj;

			FUsedCertificate = -1;

			TElX509Certificate Cert;
			TElPKCS7Recipient Recipient;
			Recipient = null;
			int j, CertIndex = -1;
			byte[] Key = null;
			// OutBuffer and OutSize are placeholders; with an output stream, DecryptContent writes
			// there and skips every capacity check.
			int OutSize = 0;
			byte[] OutBuffer = null;
			FErrorInfo = "";
			TElSymmetricKeyMaterial KeyMaterial = null;
			FOriginatorCertificates.Clear();
			FOriginatorCRLs.Clear();
			FUnprotectedAttributes.Count = 0;

			if ((1 & DecryptionOptions) == 1)
			{
				Msg.NoOuterContentInfo = true;
				Msg.ContentType = TSBPKCS7ContentType.ctEnvelopedData;
			}

			// InCount is narrowed to int before it is passed to LoadFromStream.
			result = Msg.LoadFromStream(InStream, (int)InCount);
			if (result != 0)
			{
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return 0x2006;
			}

			if (Msg.ContentType != TSBPKCS7ContentType.ctEnvelopedData)
			{
				result = 0x2001;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			// The remaining steps follow the buffer overload, except that no output size checks
			// are made, because plaintext goes straight to OutStream.
			ExtractRecipientIDs(Msg);
			ExtractOtherInfo(Msg);

			if (FCertStorage == null)
			{
				result = 0x2002;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			CertIndex = 0;
			j = -1;
			bool ALookForMore;
			do
			{
				Cert = FindRecipientCertificate(Msg, ref Recipient, ref CertIndex);
				if (Cert == null)
				{
					result = 0x2002;
					Obj = Msg;
					SBUtils.__Global.FreeAndNil(ref Obj);
					return result;
				}
				
				if (DecryptKey(Cert, Recipient, ref Key))
					j = 0;
				else
				{
					if (ImportEncryptedSymmetricKey(Cert, Recipient, Msg, ref KeyMaterial))
						j = 0;
					else
						CertIndex = CertIndex + 1;
				}
				ALookForMore = (j != 0) && (CertIndex < FCertStorage.Count);
			} while (ALookForMore);

			if (j != 0)
			{
				result = 0x2003;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			// On failure, part of the plaintext may already have been written to OutStream before
			// 0x2005 is returned.
			if (DecryptContent(Msg.EnvelopedData.EncryptedContent, Key, KeyMaterial, ref OutBuffer, ref OutSize, OutStream))
				j = 0;
			else
				j = 0x2005;

			if (KeyMaterial != null)
			{
				Obj = KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref Obj);
				KeyMaterial = Obj as TElSymmetricKeyMaterial;
			}

			if (j != 0)
				result = 0x2005;
			else
				result = 0;

			Obj = Msg;
			SBUtils.__Global.FreeAndNil(ref Obj);
			if (result == 0)
				FUsedCertificate = CertIndex;
			return result;
		}


		/// <summary>
		/// Decrypts a message using external key.
		/// </summary>
		/// <param name="Key">External key.</param>
		/// <param name="InStream">Input stream.</param>
		/// <param name="OutStream">Output stream.</param>
		/// <param name="InCount">Number of bytes of input stream to process.</param>
		public int Decrypt(Stream InStream, Stream OutStream, byte[] Key, long InCount=0)
		{
			SBUtils.__Global.CheckLicenseKey();

			#pragma warning disable 162
			if ((SBUtils.__Global.GetVersion() != 0) || (SBUtils.__Global.GetUserName() != SBUtils.__Global.GetCompanyName()))
			{
				Thread.Sleep(1500);
			}
			#pragma warning restore 162

			TElPKCS7Message Msg;
			int result;
			int KeyLen = Key != null ? Key.Length : 0;
			byte[] KeyBuf = null;
			byte[] OutBuffer = null;
			int OutSize = 0;
			object Obj;

			Msg = new TElPKCS7Message();
			FUsedCertificate = -1;
			FErrorInfo = "";
			FOriginatorCertificates.Clear();
			FOriginatorCRLs.Clear();
			FUnprotectedAttributes.Count = 0;
			// InCount is narrowed to int, as in the other stream overload.
			result = Msg.LoadFromStream(InStream, (int)InCount); 
			if (result != 0)
			{
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return 0x2006;
			}

			// The validation order matches the external-key buffer overload: content type, then
			// clearing of IDs, version and inner content type.
			if (Msg.ContentType != TSBPKCS7ContentType.ctEncryptedData)
			{
				result = 0x2001;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			ClearCertIDs();

			if (Msg.EncryptedData.Version > 2)
			{
				result = 0x2006;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			if (!SBUtils.__Global.CompareContent(Msg.EncryptedData.EncryptedContent.ContentType, SBPKCS7.__Global.SB_OID_PKCS7_DATA))
			{
				result = 0x2001;
				Obj = Msg;
				SBUtils.__Global.FreeAndNil(ref Obj);
				return result;
			}

			SBUtils.__Global.SetLength(ref KeyBuf, KeyLen);

			SBUtils.__Global.Move(Key, 0, KeyBuf, 0, KeyBuf != null ? KeyBuf.Length : 0);

			// Plaintext is written to OutStream; OutBuffer and OutSize are unused placeholders.
			if (DecryptContent(Msg.EncryptedData.EncryptedContent, KeyBuf, null, ref OutBuffer, ref OutSize, OutStream))
				result = 0;
			else
				result = 0x2005;

			Obj = Msg;
			SBUtils.__Global.FreeAndNil(ref Obj);
			return result;
		}

		/// <summary>
		/// Returns true only when the buffer parses and its content type is encrypted data; a parse
		/// error simply yields false.
		/// </summary>
		public static bool IsConventionallyEncrypted(byte[] Buffer)
		{
			SBUtils.__Global.CheckLicenseKey();

			TElPKCS7Message Msg = new TElPKCS7Message();
			int result = Msg.LoadFromBuffer(Buffer);
			bool Result = result == 0 && Msg.ContentType == TSBPKCS7ContentType.ctEncryptedData;
			object Obj = Msg;
			SBUtils.__Global.FreeAndNil(ref Obj);
			return Result;
		}

		public event TSBCertIDsEvent OnCertIDs
		{
			add
			{
				// Handlers are combined into one multicast delegate, which ExtractRecipientIDs
				// invokes with the collected IDs.
				FOnCertIDs = (TSBCertIDsEvent)Delegate.Combine(FOnCertIDs, value);
			}
			remove
			{
				FOnCertIDs = (TSBCertIDsEvent)Delegate.Remove(FOnCertIDs, value);
			}
		}

		/// <summary>
		/// Indicates the detected message algorithm.
		/// </summary>
		public int Algorithm
		{
			// Holds the value set by the most recent DecryptContent, even if that decryption
			// failed.
			get { return FAlgorithm; }
		}

		/// <summary>
		/// Indicates the length of the detected algorithm key, in bits.
		/// </summary>
		public int BitsInKey
		{
			get { return FBitsInKey; }
		}

		/// <summary>
		/// Allows to access the IDs of the certificates sent within the message.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("CertIDs")]
		public TElPKCS7Issuer this[int Index]
		{
			get
			{
				return GetCertIDs(Index);
			}
		}

		/// <summary>
		/// Retrieves the number of the certificate IDs found in the message.
		/// </summary>
		public int CertIDCount
		{
			get
			{
				return GetCertIDCount();
			}
		}

		/// <summary>
		/// Retrieves the index of the certificate that was used for the decryption.
		/// </summary>
		/// <remarks>Value of -1 indicates that no certificate was used for the decryption.</remarks>
		public int UsedCertificate
		{
			get
			{
				return GetUsedCertificate();
			}
		}

		/// <summary>
		/// Indicates whether OAEP (optimal asymmetric encryption) padding was used in the message. This setting is only applicable when the message is RSA-encrypted.
		/// </summary>
		public bool UseOAEP
		{
			// Reads FUseOAEP without changing it.
			get { return FUseOAEP; }
		}

		/// <summary>
		/// Contains a set of the certificates included in the message.
		/// </summary>
		public TElMemoryCertStorage OriginatorCertificates
		{
			// The decryptor owns this collection, and each Decrypt call replaces its contents.
			get { return FOriginatorCertificates; }
		}

		/// <summary>
		/// Contains a set of the CRLs included in the message.
		/// </summary>
		public TElMemoryCRLStorage OriginatorCRLs
		{
			get { return FOriginatorCRLs; }
		}

		/// <summary>
		/// Contains a set of the unprotected attributes of the message.
		/// </summary>
		public TElPKCS7Attributes UnprotectedAttributes
		{
			get { return FUnprotectedAttributes; }
		}

		/// <summary>
		/// Certificate storage that will be used for the message decryption.
		/// </summary>
		public TElCustomCertStorage CertStorage
		{
			// No certificates are copied; Decrypt searches this storage directly by index.
			get { return FCertStorage; }
			set
			{
				SetCertStorage(value);
			}
		}

		/// <summary>
		/// Message decryption options.
		/// </summary>
		public short DecryptionOptions
		{
			get { return FDecryptionOptions; }
			// Only bit 1 has an effect, and only on the enveloped-data overloads.
			set { FDecryptionOptions = value; }
		}
	}
}
