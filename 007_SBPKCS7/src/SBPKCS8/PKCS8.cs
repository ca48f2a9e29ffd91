using System;
using System.IO;
using System.Runtime.InteropServices;

using SBUtils;
using SBConstants;
using SBX509;
using SBMD;
using SBSHA;
using SBDSA;
using SBPKCS5;
using SBASN1Tree;
using SBRDN;
using SBBlowfish;
using SBRC4;
using SBPEM;
using SBPKCS7;

using static SBUtils.__Global;
using static SBConstants.__Global;
using static SBMD.__Global;
using static SBPKCS7.__Global;
using static SBPKCS8.PKCS8Codes;

namespace SBPKCS8
{

	/// <summary>
	/// Result codes, tags and algorithm identifiers used by the PKCS#8 classes.
	/// </summary>
	internal static class PKCS8Codes
	{
		internal const int PKCS8_RESULT_SUCCESS = 0;
		internal const int PKCS8_ERROR_INVALID_ASN_DATA = 8961;
		internal const int PKCS8_ERROR_INVALID_FORMAT = 8962;
		internal const int PKCS8_ERROR_UNSUPPORTED_ALGORITHM = 8963;
		internal const int PKCS8_ERROR_INVALID_PASSWORD = 8964;
		internal const int PKCS8_ERROR_INVALID_VERSION = 8965;
		internal const int PKCS8_ERROR_INVALID_PARAMETER = 8966;
		internal const int PKCS8_ERROR_PROCESSING_FAILED = 8967;
		internal const int PKCS8_ERROR_BUFFER_TOO_SMALL = 8968;

		/// <summary>
		/// This value is compared against the result of the PEM decoder to detect data without an
		/// envelope.
		/// </summary>
		internal const int PEM_ERROR_NO_ENVELOPE = 7425;

		internal const byte ASN1_TAG_INTEGER = 0x02;
		internal const byte ASN1_TAG_OCTETSTRING = 0x04;
		internal const byte ASN1_TAG_SEQUENCE = 0x30;

		internal const int ALGORITHM_RC4 = 28673;
		internal const int ALGORITHM_DEFAULT_PBE_CIPHER = 28682;
		internal const int ALGORITHM_PBE_MAC = 28929;
	}
    
	/// <summary>
	/// Encapsulates the PKCS#8 PrivateKeyInfo structure.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS8PrivateKeyInfo
	{
		protected internal byte[] FPrivateKeyAlgorithm;
		protected internal byte[] FPrivateKeyAlgorithmParams;
		protected internal byte[] FPrivateKey;
		
		protected internal void  Clear()
		{
			SetLength(ref FPrivateKeyAlgorithm, 0);
			SetLength(ref FPrivateKeyAlgorithmParams, 0);
			SetLength(ref FPrivateKey, 0);
		}

		/// <summary>
		/// Constructor for the TElPKCS8PrivateKeyInfo object. Creates a new object.
		/// </summary>
		public TElPKCS8PrivateKeyInfo()
		{
		}

		/// <summary>
		/// Loads a PrivateKeyInfo structure from buffer.
		/// </summary>
		/// <param name="Buffer">Buffer to load structure from.</param>
		/// <param name="StartIndex">The zero-based index in the buffer at which the reading should begin.</param>
		/// <param name="Count">The number of bytes to read.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			CheckLicenseKey();
			// Fields are emptied first, so a failed load leaves empty values rather than those of
			// an earlier load.
			this.Clear();

			TElASN1ConstrainedTag top = new TElASN1ConstrainedTag();
			if (!top.LoadFromBuffer(Buffer, StartIndex, Count)) return PKCS8_ERROR_INVALID_ASN_DATA;

			// Exactly one top-level element is allowed, and it must be a SEQUENCE. Trailing data
			// after it is rejected.
			if (top.Count == 1)
			{
				if (!top.GetField(0).IsConstrained || top.GetField(0).TagId != ASN1_TAG_SEQUENCE) return PKCS8_ERROR_INVALID_FORMAT;
			}
			else return PKCS8_ERROR_INVALID_FORMAT;

			TElASN1ConstrainedTag seq = top.GetField(0) as TElASN1ConstrainedTag;
			// Version, algorithm and key are required. A fourth element is accepted but not read.
			if (seq.Count < 3 || seq.Count > 4) return PKCS8_ERROR_INVALID_FORMAT;

			if (seq.GetField(0).IsConstrained || seq.GetField(0).TagId != ASN1_TAG_INTEGER) return PKCS8_ERROR_INVALID_FORMAT;
			byte[] data = (seq.GetField(0) as TElASN1SimpleTag).Content;
			// Only version 0 is accepted, encoded as the single content byte 0.
			if (data == null || data.Length != 1 || data[0] != 0)
			{
				return PKCS8_ERROR_INVALID_VERSION;
			}
			int result = ProcessAlgorithmIdentifier(seq.GetField(1), ref FPrivateKeyAlgorithm, ref FPrivateKeyAlgorithmParams, false);
			if (result != PKCS8_RESULT_SUCCESS) return result;

			if (seq.GetField(2).IsConstrained || seq.GetField(2).TagId != ASN1_TAG_OCTETSTRING) return PKCS8_ERROR_INVALID_FORMAT;
			FPrivateKey = (seq.GetField(2) as TElASN1SimpleTag).Content;

			return PKCS8_RESULT_SUCCESS;
		}
		
		/// <summary>
		/// Saves a PrivateKeyInfo structure to buffer.
		/// </summary>
		/// <param name="Buffer">Buffer to save structure to.</param>
		/// <param name="StartIndex">The zero-based byte offset in buffer at which to begin storing the data.</param>
		/// <param name="Count">On entry, contains the size of the Buffer, on exit, contains the number of bytes saved.</param>
		/// <returns>True if successful or false otherwise.</returns>
		public bool SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count)
		{
			CheckLicenseKey();
			
			TElASN1ConstrainedTag top = new TElASN1ConstrainedTag();
			top.TagId = ASN1_TAG_SEQUENCE;

			TElASN1SimpleTag sim;
			TElASN1ConstrainedTag seq;

			// The version is written as the single byte 0, the only form LoadFromBuffer accepts.
			sim = top.GetField(top.AddField(false)) as TElASN1SimpleTag;
			sim.TagId = ASN1_TAG_INTEGER;
			sim.Content = new byte[]{0};

			seq = top.GetField(top.AddField(true)) as TElASN1ConstrainedTag;
			SaveAlgorithmIdentifier(seq, FPrivateKeyAlgorithm, FPrivateKeyAlgorithmParams, 0, true);

			sim = top.GetField(top.AddField(false)) as TElASN1SimpleTag;
			sim.TagId = ASN1_TAG_OCTETSTRING;
			sim.Content = FPrivateKey;

			byte[] data = new byte[]{};
			int size = 0;
			// The first encoding pass only measures, and the second fills a buffer of exactly that
			// size.
			top.SaveToBuffer(ref data, ref size);
			
			bool result = false;
			// Nothing is written unless the encoding fits. Count still returns the required size,
			// so a first call with Count 0 works as a size query.
			if (size <= Count) 
			{
				SetLength(ref data, size);
				top.SaveToBuffer(ref data, ref size);

				Move(data, 0, Buffer, StartIndex, size);
				result = true;
			}
			Count = size;
			return result;
		}

		/// <summary>
		/// Loads a PrivateKeyInfo structure from stream.
		/// </summary>
		/// <param name="Stream">Stream to load structure from.</param>
		/// <param name="Count">The number of bytes to read. 0 stands for read all the stream.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int LoadFromStream(Stream Stream, int Count = 0)
		{
			// Zero means the stream's full length, which assumes the stream is positioned at its
			// start.
			if (Count == 0) Count = (int)Stream.Length;

			byte[] ba = new byte[]{};
			SetLength(ref ba, Count);
			if (Count > 0)
			{
				int total = 0, n;
				// Read may return fewer bytes than asked. The loop stops at end of stream, and
				// only the bytes actually read are parsed.
				while ((total < Count) && ((n = Stream.Read(ba, total, Count - total)) > 0))
					total += n;
				return LoadFromBuffer(ba, 0, total);
			}
			else
				return PKCS8_ERROR_INVALID_FORMAT;
		}

		/// <summary>
		/// Saves a PrivateKeyInfo structure to stream.
		/// </summary>
		/// <param name="Stream">Stream to save structure to.</param>
		/// <returns>True if successful or false otherwise.</returns>
		public bool SaveToStream(Stream Stream)
		{
			byte[] ba = new byte[]{};
			int size = 0;

			// The first call with an empty buffer only obtains the required size.
			this.SaveToBuffer(ba, 0, ref size);
			SetLength(ref ba, size);
			bool result = this.SaveToBuffer(ba, 0, ref size);

			if (!result) return result;
			Stream.Write(ba, 0, size);

			return result;
		}

		/// <summary>
		/// Private key algorithm.
		/// </summary>
		public byte[] PrivateKeyAlgorithm { get => FPrivateKeyAlgorithm; set => FPrivateKeyAlgorithm = value; }

		/// <summary>
		/// Private key algorithm parameters.
		/// </summary>
		public byte[] PrivateKeyAlgorithmParams { get => FPrivateKeyAlgorithmParams; set => FPrivateKeyAlgorithmParams = value; }

		/// <summary>
		/// Private key.
		/// </summary>
		public byte[] PrivateKey { get => FPrivateKey; set => FPrivateKey = value; }
		
	} // class TElPKCS8PrivateKeyInfo
	
	/// <summary>
	/// Encapsulates a PKCS#8 private key, either plain (PrivateKeyInfo) or encrypted (EncryptedPrivateKeyInfo).
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS8PrivateKey : TSBDisposableBase
	{
		private TElPKCS8PrivateKeyInfo FKeyInfo;
		private TElPKCS8EncryptedPrivateKeyInfo FEncryptedKeyInfo;
		private int FAlgorithm;
		private bool FUseNewFeatures;

		private int ProcessEncryptedInfo(string Password)
		{
			TRC4Context RC4 = default(TRC4Context);
			byte[] ba = null;
			TElPKCS5PBE PBE;
			int Size;
			// Missing encrypted data is treated as zero length.
			int EncryptedLength = FEncryptedKeyInfo.FEncryptedData == null ? 0 : FEncryptedKeyInfo.FEncryptedData.Length;
			
			int result = 0;
			// PKCS #5 schemes go through TElPKCS5PBE. RC4 is handled separately below, and
			// anything else is unsupported.
			if (TElPKCS5PBE.IsAlgorithmSupported(FEncryptedKeyInfo.FEncryptionAlgorithm))
			{
				try
				{
					PBE = new TElPKCS5PBE(FEncryptedKeyInfo.FEncryptionAlgorithm, FEncryptedKeyInfo.FEncryptionAlgorithmParams);
					try
					{
						Size = 0;
						// The first Decrypt call, with Size 0 and no output buffer, only reports
						// the plaintext size.
						PBE.Decrypt(FEncryptedKeyInfo.FEncryptedData, 0, EncryptedLength, ba, 0, ref Size, Password);
						SetLength(ref ba, Size);
						PBE.Decrypt(FEncryptedKeyInfo.FEncryptedData, 0, EncryptedLength, ba, 0, ref Size, Password);
						SetLength(ref ba, Size);
						// The cipher and PKCS #5 version found here are kept so that saving with a
						// passphrase re-encrypts under the same scheme.
						FAlgorithm = PBE.Algorithm;
						// This is true only for PKCS #5 v2, which makes later saves use PBES2.
						FUseNewFeatures = PBE.Version == TSBPKCS5Version.sbP5v2;
					}
					finally { object temp = PBE; FreeAndNil(ref temp); PBE = temp as TElPKCS5PBE; }
				}
				catch (EElPKCS5UnsupportedError)
				{
					result = PKCS8_ERROR_UNSUPPORTED_ALGORITHM;
				}
				catch (EElPKCS5InvalidParameterError)
				{
					result = PKCS8_ERROR_INVALID_PARAMETER;
				}
				catch (EElPKCS5InvalidPasswordError)
				{
					result = PKCS8_ERROR_INVALID_PASSWORD;
				}
				catch (Exception)
				{
					result = PKCS8_ERROR_PROCESSING_FAILED;
				}
			}
			else if (GetAlgorithmByOID(FEncryptedKeyInfo.FEncryptionAlgorithm, false) == ALGORITHM_RC4)
			{
				// The RC4 key is the 16-byte MD5 digest of the password bytes, with no salt or
				// parameters. SaveToBuffer derives it the same way, so the two paths must stay in
				// step.
				byte[] temp = DigestToByteArray128(HashMD5(BytesOfString(Password)));
				SetLength(ref ba, 16);
				Move(temp, 0, ba, 0, 16);
				SBRC4.__Global.Initialize(ref RC4, ba);
				SetLength(ref ba, EncryptedLength);
				SBRC4.__Global.Decrypt(ref RC4, FEncryptedKeyInfo.FEncryptedData, ref ba, (uint)EncryptedLength);
				FAlgorithm = ALGORITHM_RC4;
			}
			else return PKCS8_ERROR_UNSUPPORTED_ALGORITHM;

			if (result == PKCS8_RESULT_SUCCESS)
			{
				result = FKeyInfo.LoadFromBuffer(ba, 0, ba == null ? 0 : ba.Length);
				// A wrong password yields plaintext that fails to parse as ASN.1, so that parse
				// error is reported as an invalid password rather than bad data.
				if (result == PKCS8_ERROR_INVALID_ASN_DATA) result = PKCS8_ERROR_INVALID_PASSWORD;
			}
			
			return result;
		}

		private void SetSymmetricAlgorithm(int Value)
		{
			FAlgorithm = Value;
		}

		private int GetSymmetricAlgorithm()
		{
			return FAlgorithm;
		}

		private void SetUseNewFeatures(bool Value)
		{
			FUseNewFeatures = Value;
		}

		private bool GetUseNewFeatures()
		{
			return FUseNewFeatures;
		}

		private byte[] GetKeyMaterial()
		{
			return FKeyInfo.FPrivateKey;
		}

		private void SetKeyMaterial(byte[] Value)
		{
			// The setters store a copy of the caller's array. The getters return the stored array
			// itself, so changes made through it alter the key.
			FKeyInfo.FPrivateKey = CloneBuffer(Value);
		}

		private byte[] GetKeyAlgorithm()
		{
			return FKeyInfo.FPrivateKeyAlgorithm;
		}

		private void SetKeyAlgorithm(byte[] Value)
		{
			FKeyInfo.FPrivateKeyAlgorithm = CloneBuffer(Value);
		}

		private byte[] GetKeyAlgorithmParams()
		{
			return FKeyInfo.FPrivateKeyAlgorithmParams;
		}

		private void SetKeyAlgorithmParams(byte[] Value)
		{
			FKeyInfo.FPrivateKeyAlgorithmParams = CloneBuffer(Value);
		}

		protected override void Dispose(bool Disposing)
		{
			if (!Disposed)
			{
				try
				{
					// Owned objects are freed only on explicit disposal. The base disposal runs in
					// every case.
					if (Disposing)
					{
						object temp = FKeyInfo;
						FreeAndNil(ref temp);
						FKeyInfo = temp as TElPKCS8PrivateKeyInfo;
						temp = FEncryptedKeyInfo;
						FreeAndNil(ref temp);
						FEncryptedKeyInfo = temp as TElPKCS8EncryptedPrivateKeyInfo;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		/// <summary>
		/// Constructor for the TElPKCS8PrivateKey object. Creates a new object.
		/// </summary>
		public TElPKCS8PrivateKey()
		{
			FKeyInfo = new TElPKCS8PrivateKeyInfo();
			FEncryptedKeyInfo = new TElPKCS8EncryptedPrivateKeyInfo();
			FUseNewFeatures = false;
		}

		/// <summary>
		/// Loads a PrivateKey structure from buffer.
		/// </summary>
		/// <param name="Buffer">Buffer to load structure from.</param>
		/// <param name="StartIndex">The zero-based index in the buffer at which the reading should begin.</param>
		/// <param name="Count">The number of bytes to read.</param>
		/// <param name="Passphrase">The passphrase used to decrypt the key.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int LoadFromBuffer(byte[] Buffer, int StartIndex, int Count, string Passphrase)
		{
			CheckLicenseKey();

			// Reset before loading so the cipher of an earlier load does not survive a failed one.
			FAlgorithm = 0xFFFF;

			byte[] temp = null;
			// PEM text is longer than the bytes it decodes to, so a buffer of Count bytes holds
			// the decoded result.
			SetLength(ref temp, Count);
			int Size = Count;
			byte[] b = CloneBuffer(Buffer, StartIndex, Count);
			string Header = null;
			byte[] decoded = null;
			Size = 0;
			// The first call with Size 0 only reports the needed size. The second call decodes
			// into a buffer of that size.
			SBPEM.__Global.Decode(b, ref decoded, Passphrase, ref Size, ref Header);
			SetLength(ref decoded, Size);
			int result = SBPEM.__Global.Decode(b, ref decoded, Passphrase, ref Size, ref Header);
			Move(decoded, 0, temp, 0, Size);

			switch (result) 
			{
				// Data without a PEM envelope is taken as raw DER and copied unchanged from the
				// caller's buffer.
				case PEM_ERROR_NO_ENVELOPE: // The data is not PEM-enveloped and is taken as is
				{
					Size = Count;
					SetLength(ref temp, Size);
					Move(Buffer, StartIndex, temp, 0, temp == null ? 0 : temp.Length);
					break;
				}

				case PKCS8_RESULT_SUCCESS:
				{
					break;
				}

				default:
				{
					return result;
				}
			}
			
			// Plain PrivateKeyInfo is tried first. Only if that parse fails is the same data read
			// as EncryptedPrivateKeyInfo and decrypted with the passphrase.
			result = FKeyInfo.LoadFromBuffer(temp, 0, Size);
			if (result != PKCS8_RESULT_SUCCESS) 
			{
				result = FEncryptedKeyInfo.LoadFromBuffer(temp, 0, Size);
				if (result != PKCS8_RESULT_SUCCESS) return result;

				result = this.ProcessEncryptedInfo(Passphrase);
				if (result != PKCS8_RESULT_SUCCESS) return result;
			}
			else
				FAlgorithm = ALGORITHM_DEFAULT_PBE_CIPHER;

			return result;
		}

		/// <summary>
		/// Saves a PrivateKey structure to buffer.
		/// </summary>
		/// <param name="Buffer">Buffer to save structure to.</param>
		/// <param name="StartIndex">The zero-based byte offset in buffer at which to begin storing the data.</param>
		/// <param name="Count">On entry, contains the size of the Buffer, on exit, contains the number of bytes saved.</param>
		/// <param name="Passphrase">The passphrase used to encrypt the structure.</param>
		/// <param name="UsePEMEnvelope">If True, the structure is encoded in the PEM envelope.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int SaveToBuffer(byte[] Buffer, int StartIndex, ref int Count, string Passphrase, bool UsePEMEnvelope = true)
		{
			byte[] b = null, ba = null;
			int Size;
			string PEMHeader;
			int result;

			// Saving requires a key algorithm OID, whether encrypted or not.
			if (this.FKeyInfo.FPrivateKeyAlgorithm == null || this.FKeyInfo.FPrivateKeyAlgorithm.Length == 0) return PKCS8_ERROR_UNSUPPORTED_ALGORITHM;
			
			// A null or empty passphrase saves the key unencrypted under the "PRIVATE KEY" PEM
			// header.
			if (Passphrase != null && Passphrase.Length != 0)
			{
				if (FAlgorithm == ALGORITHM_RC4)
				{
					Size = 0;
					this.FKeyInfo.SaveToBuffer(b, 0, ref Size);
					SetLength(ref b, Size);
					FKeyInfo.SaveToBuffer(b, 0, ref Size);
					SetLength(ref b, Size);

					byte[] temp = DigestToByteArray128(HashMD5(BytesOfString(Passphrase)));
					TRC4Context RC4 = default(TRC4Context);
					SBRC4.__Global.Initialize(ref RC4, temp);

					// RC4 is a stream cipher, so the ciphertext is exactly as long as the encoded
					// PrivateKeyInfo.
					SetLength(ref FEncryptedKeyInfo.FEncryptedData, Size);
					SetLength(ref ba, Size);
					SBRC4.__Global.Encrypt(ref RC4, b, ref ba, (uint)Size);
					Move(ba, 0, FEncryptedKeyInfo.FEncryptedData, 0, Size);
					// The RC4 scheme carries no parameters. The key comes from the passphrase
					// alone.
					FEncryptedKeyInfo.FEncryptionAlgorithmParams = EmptyBuffer;
					FEncryptedKeyInfo.FEncryptionAlgorithm = SB_OID_RC4;
				}
				else
				{
					Size = 0;
					this.FKeyInfo.SaveToBuffer(b, 0, ref Size);
					SetLength(ref b, Size);
					this.FKeyInfo.SaveToBuffer(b, 0, ref Size);
					SetLength(ref b, Size);

					TElPKCS5PBE PBE;
							
					// SelectPBE returns null when the PBE cannot be built from FAlgorithm, which
					// is reported as an unsupported algorithm.
					PBE = this.SelectPBE();
					if (PBE == null) return PKCS8_ERROR_UNSUPPORTED_ALGORITHM;
					try
					{
						try
						{
							int EncryptedSize = 0;
							PBE.Encrypt(b, 0, Size, ba, 0, ref EncryptedSize, Passphrase);
							SetLength(ref ba, EncryptedSize);
							PBE.Encrypt(b, 0, Size, ba, 0, ref EncryptedSize, Passphrase);
							SetLength(ref ba, EncryptedSize);
							FEncryptedKeyInfo.FEncryptionAlgorithm = PBE.EncryptionAlgorithmOID;
							FEncryptedKeyInfo.FEncryptionAlgorithmParams = PBE.EncryptionAlgorithmParams;
							FEncryptedKeyInfo.FEncryptedData = ba;
						}
						finally { object temp = PBE; FreeAndNil(ref temp); PBE = temp as TElPKCS5PBE; }
					}
					catch (Exception)
					{
						// Any failure while encrypting is reported as an unsupported algorithm.
						return PKCS8_ERROR_UNSUPPORTED_ALGORITHM;
					}
				}
				Size = 0;
				FEncryptedKeyInfo.SaveToBuffer(ba, 0, ref Size);
				SetLength(ref ba, Size);
				FEncryptedKeyInfo.SaveToBuffer(ba, 0, ref Size);
				PEMHeader = "ENCRYPTED PRIVATE KEY";
			}
			else
			{
				Size = 0;
				FKeyInfo.SaveToBuffer(ba, 0, ref Size);
				SetLength(ref ba, Size);
				this.FKeyInfo.SaveToBuffer(ba, 0, ref Size);
				SetLength(ref ba, Size);

				PEMHeader = "PRIVATE KEY";
			}

			if (UsePEMEnvelope)
			{
				Size = 0;
				SBPEM.__Global.Encode(ba, ref b, ref Size, PEMHeader, false, "");
				SetLength(ref b, Size);
				SBPEM.__Global.Encode(ba, ref b, ref Size, PEMHeader, false, "");

				// Count is set to the required size even on failure, so the caller can allocate
				// that much and call again.
				if (Size > Count) result = PKCS8_ERROR_BUFFER_TOO_SMALL; 
				else
				{
					Move(b, 0, Buffer, StartIndex, Size);
					result = PKCS8_RESULT_SUCCESS;
				}
				Count = Size;
			}
			else
			{
				if (Size > Count) result = PKCS8_ERROR_BUFFER_TOO_SMALL; 
				else
				{
					Move(ba, 0, Buffer, StartIndex, Size);
					result = PKCS8_RESULT_SUCCESS;
				}
				Count = Size;
			}

			return result;
		}

		/// <summary>
		/// Loads a PrivateKey structure from stream.
		/// </summary>
		/// <param name="Stream">The stream to load structure from.</param>
		/// <param name="Passphrase">The passphrase used to decrypt the key.</param>
		/// <param name="Count">The number of bytes to read. 0 stands for read the rest of the stream.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int LoadFromStream(Stream Stream, string Passphrase, int Count = 0)
		{
			// Zero means everything from the current position to the end of the stream.
			if (Count == 0) Count = (int)(Stream.Length - Stream.Position);

			byte[] ba = new byte[]{};
			SetLength(ref ba, Count);
			if (Count > 0)
			{
				// An empty remainder returns INVALID_FORMAT without parsing.
				int total = 0, n;
				while ((total < Count) && ((n = Stream.Read(ba, total, Count - total)) > 0))
					total += n;
				return this.LoadFromBuffer(ba, 0, total, Passphrase);
			}
			else
				return PKCS8_ERROR_INVALID_FORMAT;
		}

		/// <summary>
		/// Saves a PrivateKey structure to stream.
		/// </summary>
		/// <param name="Stream">The stream to save structure to.</param>
		/// <param name="Passphrase">The passphrase used to encrypt the structure.</param>
		/// <param name="UsePEMEnvelope">If True, the structure is encoded in the PEM envelope.</param>
		/// <returns>0 if successful or an error code otherwise.</returns>
		public int SaveToStream(Stream Stream, string Passphrase, bool UsePEMEnvelope = true)
		{
			byte[] ba = new byte[]{};
			int size = 0;

			// The first call only measures, so its result is ignored. The second call's result is
			// returned.
			this.SaveToBuffer(ba, 0, ref size, Passphrase, UsePEMEnvelope);
			SetLength(ref ba, size);
			int result = this.SaveToBuffer(ba, 0, ref size, Passphrase, UsePEMEnvelope);
			Stream.Write(ba, 0, size);

			return result;
		}

		/// <summary>
		/// Specifies the type of the symmetric algorith to use when encrypting the key.
		/// </summary>
		public int SymmetricAlgorithm { get => this.GetSymmetricAlgorithm(); set => this.SetSymmetricAlgorithm(value); }

		/// <summary>
		/// When set to true, the PBES2 (PKCS #5 v2.0) feature is enabled.
		/// </summary>
		public bool UseNewFeatures { get => this.GetUseNewFeatures(); set => this.SetUseNewFeatures(value); }

		/// <summary>
		/// Key material.
		/// </summary>
		public byte[] KeyMaterial { get => this.GetKeyMaterial(); set => this.SetKeyMaterial(value); }

		/// <summary>
		/// Algorithm of the key.
		/// </summary>
		public byte[] KeyAlgorithm { get => this.GetKeyAlgorithm(); set => this.SetKeyAlgorithm(value); }

		/// <summary>
		/// Algorithm parameters of the key.
		/// </summary>
		public byte[] KeyAlgorithmParams { get => this.GetKeyAlgorithmParams(); set => this.SetKeyAlgorithmParams(value); }

		private TElPKCS5PBE SelectPBE()
		{
			try
			{
				// This uses the chosen cipher, the fixed MAC algorithm, and PBES2 only when
				// UseNewFeatures is set.
				return new TElPKCS5PBE(this.FAlgorithm, ALGORITHM_PBE_MAC, this.FUseNewFeatures);
			}
			catch (Exception)
			{
			}
			return null;
		}
	} // class TElPKCS8PrivateKey

	/// <summary>
	/// Exception which reports error codes from the component.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElPKCS8Error : EZalreNoError
	{
		public EElPKCS8Error(string Message) : base(Message) {}
		public EElPKCS8Error(string Message, int Code, int Fake = 0) : base(Message, Code, Fake) {}
		public EElPKCS8Error(string Message, int Code, bool InsertCodeToErrorMessage, int Fake = 0) : base(Message, Code, InsertCodeToErrorMessage, Fake) {}

	} // class EElPKCS8Error

}
