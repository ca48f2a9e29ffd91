using System;
using System.IO;
using System.Runtime.InteropServices;
using SBUtils;
using SBMath;
using SBCryptoProv;
using SBCryptoProvBuiltIn;
using SBConstants;
using static SBUtils.__Global;

namespace SBCryptoProvBuiltInPKI
{
	/// <summary>
	/// Represents a wrapper for a pair of keys used in public key cryptography.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public partial class TElBuiltInPublicKeyCrypto : TSBDisposableBase
	{
		protected internal TElCustomCryptoKey FKeyMaterial;

		protected internal byte[] FOutput;
		protected internal Stream FOutputStream;
		protected internal bool FOutputIsStream;
		protected internal bool FFinished;
		protected internal bool FInputIsHash;
        protected internal TElCustomCryptoProvider FCryptoProvider;



		/// <summary>
		/// Gets or sets the key used in this cryptographic operation.
		/// </summary>
		public TElCustomCryptoKey KeyMaterial
		{
			get
			{
				return FKeyMaterial;
			}

			set
			{
				SetKeyMaterial(value);
			}
		}


		/// <summary>
		/// The base class supports no operation. Every capability query and every Init, Update or
		/// Final step throws until a subclass overrides it.
		/// </summary>
		protected virtual bool GetSupportsEncryption()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Indicates if this key supports encryption.
		/// </summary>
		public bool SupportsEncryption
		{
			get
			{
				return GetSupportsEncryption();
			}
		}


		protected virtual bool GetSupportsSigning()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Is this key able to sign.
		/// </summary>
		public bool SupportsSigning
		{
			get
			{
				return GetSupportsSigning();
			}
		}

        /// <summary>
		/// Determines if data to be signed is an already calculated hash.
		/// </summary>
		public bool InputIsHash
        {
			get
			{
				return FInputIsHash;
			}
			set
			{
				FInputIsHash = value;
			}
		}


		/// <summary>
		/// Subclasses override this to check or convert the key. The KeyMaterial setter always goes
		/// through this method, so writing to the field directly skips that override.
		/// </summary>
		protected virtual void SetKeyMaterial(
			TElCustomCryptoKey Material)
		{
			FKeyMaterial = Material;
		}

		protected virtual void WriteToOutput(
			byte[] Buffer,
			int Index,
			int Size)
		{
			int I;

			// Stream mode writes straight through, so FOutput stays untouched and the length
			// checks after processing see it as empty.
			if (FOutputIsStream)
			{
				FOutputStream.Write(Buffer, Index, Size);
			}
			else
			{
				// Buffer mode appends: the array grows by Size bytes and the new data is copied
				// after the existing bytes. For example, 256 held plus 128 written gives 384. A
				// null buffer counts as empty.
				I = (FOutput == null) ? 0 : FOutput.Length;
				SetLength(ref FOutput, I + Size);
				Move(Buffer, Index, FOutput, I, Size);
			}
		}

		protected virtual void Reset()
		{
			SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;
			FFinished = false;
		}

		/// <summary>
		/// Every buffer or stream operation calls this first, so output from a previous call is
		/// never mixed into the next. It clears the same state as Reset, and either can be
		/// overridden independently.
		/// </summary>
		protected virtual void PrepareForOperation()
		{
			SetLength(ref FOutput, 0);
			FOutputStream = null;
			FOutputIsStream = false;
			FFinished = false;
		}

		protected override void Dispose(bool Disposing)
		{
			// The flag named em is declared outside this class; when it is set, cleanup and the
			// base call are both skipped, so Dispose does nothing.
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						// The buffered output is dropped only on an explicit dispose. The base
						// Dispose runs in the finally block, so it still runs if this step throws.
						FOutput = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		public TElBuiltInPublicKeyCrypto()
		{
		}

		/// <summary>
		/// This base class supports no algorithm, so these constructors always throw; derived classes provide their own.
		/// </summary>
		public TElBuiltInPublicKeyCrypto(int Alg)
		{
			throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", Alg));
		}

		public TElBuiltInPublicKeyCrypto(byte[] OID)
		{
			throw new EElBuiltInCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(OID)));
		}


		/// <summary>
		/// Initializes a signing operation.
		/// </summary>
		public virtual void SignInit(bool Detached)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Continues a signing operation by feeding more input data.
		/// </summary>
		public virtual void SignUpdate(
			byte[] Buffer,
			int Index,
			int Size)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Finishes the signing operation returning a signature.
		/// </summary>
		public virtual void SignFinal(
			ref byte[] Buffer,
			int StartIndex,
			ref int Size)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}


		/// <summary>
		/// Initializes an encryption operation.
		/// </summary>
		public virtual void EncryptInit()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Continues an encryption operation by feeding more input data.
		/// </summary>
		/// <param name="Buffer">Buffer to encrypt data from.</param>
		/// <param name="Index">The first character position from which the data will be encrypted.</param>
		/// <param name="Size">The number of bytes in the Buffer to encrypt.
		/// </param>
		public virtual void EncryptUpdate(
			byte[] Buffer,
			int Index,
			int Size)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Finishes an encryption operation.
		/// </summary>
		public virtual void EncryptFinal()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}


		/// <summary>
		/// Initializes a decryption operation.
		/// </summary>
		public virtual void DecryptInit()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Continues a decryption operation by feeding more input data.
		/// </summary>
		public virtual void DecryptUpdate(
			byte[] Buffer,
			int Index,
			int Size)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Finishes a decryption operation.
		/// </summary>
		public virtual void DecryptFinal()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}


		/// <summary>
		/// Initializes a hash verification operation.
		/// </summary>
		public virtual void VerifyInit(
			bool Detached,
			byte[] Signature,
			int Index,
			int SigSize)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Continues verification by feeding more data to it.
		/// </summary>
		public virtual void VerifyUpdate(
			byte[] Buffer,
			int Index,
			int Size)
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Finishes hash verification operation.
		/// </summary>
		public virtual int VerifyFinal()
		{
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}


		/// <summary>
		/// Encrypts data
		/// </summary>
		/// <remarks>
		/// <para>
		/// An encrypted a message is returned as a buffer. To obtain the estimated size of the
		/// output buffer, please call EstimateOutputSize first. Please note though that the estimated
		/// value is only the estimation, and for example, for those algorithms which use data paddings
		/// (e.g. block ciphers), it is recommended to take the estimated size and add a block size of the
		/// algorithm to it.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to encrypt data from.</param>
		/// <param name="InIndex">The first character position from which the data will be encrypted.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="OutBuffer">Buffer to store the encrypted data.</param>
		/// <param name="OutIndex">The first character position in the buffer from which the data will be
		/// placed.</param>
		/// <param name="OutSize">The output parameter storing the number of bytes written to the OutBuffer.
		/// If OutSize is equal to zero, only the estimated size of the output is returned in it.</param>
		public void Encrypt(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			ref byte[] OutBuffer,
			int OutIndex,
			ref int OutSize)
		{
			int I;

			if (!SupportsEncryption)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			// Encryption and verification need the public part of the key. Decryption and signing
			// check IsSecret instead.
			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			PrepareForOperation();

			// The estimate gates the call. A caller buffer smaller than the estimate is rejected
			// before any cryptographic work, unless OutSize is zero, which turns the call into a
			// size query.
			I = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoEncrypt);
			if (I > OutSize)
			{
				// OutSize of zero means "tell me the size": the estimate is returned in OutSize
				// and nothing is processed or written.
				if (OutSize == 0)
				{
					OutSize = I;
					return;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				}
			}

			EncryptInit();
			try
			{
				EncryptUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				// EncryptFinal runs in a finally block so the algorithm always completes its
				// state, even if EncryptUpdate throws. An exception from EncryptUpdate still
				// propagates after that.
				EncryptFinal();
			}

			// The estimate was checked against OutSize before processing. Output longer than
			// OutSize here means the subclass produced more than it estimated, so the copy below
			// would overrun the caller's buffer.
			if (((FOutput == null) ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElBuiltInCryptoProviderError("Internal error");
			}

			OutSize = (FOutput == null) ? 0 : FOutput.Length;
			// OutBuffer must hold at least OutIndex + OutSize bytes. The size check above is
			// against the estimate only, not against the array length.
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Decrypts data
		/// </summary>
		/// <remarks>
		/// <para>
		/// A decrypted message is returned as a buffer. To obtain the estimated size of the
		/// output buffer, please call EstimateOutputSize first. Please note though that the estimated
		/// value is only the estimation, and for example, for those algorithms which use data paddings
		/// (e.g. block ciphers), it is recommended to take the estimated size and add a block size of the
		/// algorithm to it.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to decrypt data from.</param>
		/// <param name="InIndex">The first character position from which the data will be decrypted.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="OutBuffer">Buffer to store the decrypted data.</param>
		/// <param name="OutIndex">The first character position in the buffer from which the data will be
		/// placed.</param>
		/// <param name="OutSize">The output parameter storing the number of bytes written to the OutBuffer.
		/// If OutSize is equal to zero, only the estimated size of the output is returned in it.</param>
		public void Decrypt(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			ref byte[] OutBuffer,
			int OutIndex,
			ref int OutSize)
		{
			int I;

			if (!SupportsEncryption)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			// Decryption is gated on SupportsEncryption, the same capability as encryption. A key
			// with only a public part fails here.
			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			I = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoDecrypt);
			if (I > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = I;
					return;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				}
			}

			DecryptInit();
			try
			{
				DecryptUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				// DecryptFinal runs in a finally block for the same reason as in Encrypt: the
				// operation is always closed, even on a failed update.
				DecryptFinal();
			}

			if (((FOutput == null) ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElBuiltInCryptoProviderError("Internal error");
			}

			OutSize = (FOutput == null) ? 0 : FOutput.Length;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);
		}

		/// <summary>
		/// Signs data
		/// </summary>
		/// <remarks>
		/// <para>
		/// A signed message is returned as a buffer. To obtain the estimated size of the
		/// output buffer, please call EstimateOutputSize first.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to sign data from.</param>
		/// <param name="InIndex">The first character position from which the data will be signed.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="OutBuffer">Buffer to store the signature.</param>
		/// <param name="OutIndex">The first character position in the buffer from which the signature will be
		/// placed.</param>
		/// <param name="OutSize">The output parameter storing the number of bytes written to the OutBuffer.
		/// If OutSize is equal to zero, only the estimated size of the signature is returned in it.</param>
		public void Sign(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			ref byte[] OutBuffer,
			int OutIndex,
			ref int OutSize)
		{
			int I;

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			// Signing needs the secret part of the key. SupportsSigning is checked first, so an
			// algorithm that cannot sign fails before the key is inspected.
			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			I = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoSign);
			if (I > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = I;
					return;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				}
			}

			SignInit(false);
			try
			{
				SignUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				// SignFinal writes the signature straight into the caller's OutBuffer at OutIndex
				// and updates OutSize itself. That is why no copy from FOutput follows, unlike
				// Encrypt, Decrypt and Verify.
				SignFinal(ref OutBuffer, OutIndex, ref OutSize);
			}

			if (((FOutput == null) ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElBuiltInCryptoProviderError("Internal error");
			}
		}

		/// <summary>
		/// Creates a detached signature
		/// </summary>
		/// <remarks>
		/// <para>
		/// A signed message is returned as a buffer. To obtain the estimated size of the
		/// output buffer, please call EstimateOutputSize first.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to sign data from.</param>
		/// <param name="InIndex">The first character position from which the data will be signed.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="OutBuffer">Buffer to store the signature.</param>
		/// <param name="OutIndex">The first character position in the buffer from which the signature will be
		/// placed.</param>
		/// <param name="OutSize">The output parameter storing the number of bytes written to the OutBuffer.
		/// If OutSize is equal to zero, only the estimated size of the signature is returned in it.</param>
		public void SignDetached(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			ref byte[] OutBuffer,
			int OutIndex,
			ref int OutSize)
		{
			int I;

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			I = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoSignDetached);
			if (I > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = I;
					return;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				}
			}

			SignInit(true);
			try
			{
				SignUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				// As in Sign, SignFinal places the detached signature directly into OutBuffer and
				// sets OutSize.
				SignFinal(ref OutBuffer, OutIndex, ref OutSize);
			}

			if (((FOutput == null) ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElBuiltInCryptoProviderError("Internal error");
			}
		}

		/// <summary>
		/// Verifies digital signature and outputs original data
		/// </summary>
		/// <remarks>
		/// <para>
		/// A verified message is returned as a buffer. To obtain the estimated size of the
		/// output buffer, please call EstimateOutputSize first. Please note though that the estimated
		/// value is only the estimation, and for example, for those algorithms which use data paddings,
		/// it is recommended to take the estimated size and add a block size of the
		/// algorithm to it.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to verify data from.</param>
		/// <param name="InIndex">The first character position from which the data will be verified.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="OutBuffer">Buffer to store the original data.</param>
		/// <param name="OutIndex">The first character position in the buffer from which the original data
		/// is placed.</param>
		/// <param name="OutSize">The output parameter storing the number of bytes written to the OutBuffer.
		/// If OutSize is equal to zero, only the estimated size of the output is returned in it.</param>
		public int Verify(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			ref byte[] OutBuffer,
			int OutIndex,
			ref int OutSize)
		{
			int I;
			int Result;

			// Verification is gated on SupportsSigning, not on a separate capability, and it needs
			// the public part of the key.
			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			PrepareForOperation();

			I = (int)EstimateOutputSize(InBuffer, InIndex, InSize, TSBBuiltInPublicKeyOperation.pkoVerify);
			if (I > OutSize)
			{
				if (OutSize == 0)
				{
					OutSize = I;
					// When OutSize is zero the caller only asked for a size, so no verification
					// runs. The method returns this fixed code with OutSize set to the estimate,
					// and it must be read as "size only" rather than as a verification result.
					return 0x00000003;
				}
				else
				{
					throw new EElBuiltInCryptoProviderError("Buffer too small");
				}
			}

			// An attached signature carries its own data, so no separate signature buffer is
			// passed here: null with index 0 and size 0.
			VerifyInit(false, null, 0, 0);
			try
			{
				VerifyUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				// VerifyFinal runs in a finally block, so it is reached even when VerifyUpdate
				// throws. That exception then propagates and Result is never returned.
				Result = VerifyFinal();
			}

			if (((FOutput == null) ? 0 : FOutput.Length) > OutSize)
			{
				throw new EElBuiltInCryptoProviderError("Internal error");
			}

			OutSize = (FOutput == null) ? 0 : FOutput.Length;
			Move(FOutput, 0, OutBuffer, OutIndex, OutSize);

			return Result;
		}

		/// <summary>
		/// Verifies a detached digital signature
		/// </summary>
		/// <remarks>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InBuffer">Buffer to verify data from.</param>
		/// <param name="InIndex">The first character position from which the data will be verified.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="SigBuffer">Buffer that stores detached signature.</param>
		/// <param name="SigIndex">The first character position from which the signature will be verified.</param>
		/// <param name="SigSize">The number of characters in the signature used for verification.</param>
		public int VerifyDetached(
			byte[] InBuffer,
			int InIndex,
			int InSize,
			byte[] SigBuffer,
			int SigIndex,
			int SigSize)
		{
			int Result;

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			// For detached verification the signature goes in up front, before any data is fed.
			// This call does not go through PrepareForOperation or EstimateOutputSize, so output
			// state left from an earlier operation is not cleared here.
			VerifyInit(true, SigBuffer, SigIndex, SigSize);
			try
			{
				VerifyUpdate(InBuffer, InIndex, InSize);
			}
			finally
			{
				Result = VerifyFinal();
			}

			return Result;
		}


		/// <summary>
		/// Reads data from the input stream, encrypts it and writes the encrypted
		/// data to the output stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// Count parameter is 0, the data is read until the end of the input stream
		/// is reached; a specific length can also be passed to the Count parameter.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="OutStream">Output stream to write encrypted data into.</param>
		/// <param name="Count">Number of bytes to process.</param>
		public void Encrypt(
			Stream InStream,
			Stream OutStream,
			[Optional, DefaultParameterValue(0)] int Count)
		{
			int I;
			byte[] Buffer = new byte[4096];

			if (!SupportsEncryption)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			PrepareForOperation();

			if (Count == 0)
			{
				// A Count of zero means everything from the current position to the end, so
				// InStream must support Length and Position. For example, Length 10000 at Position
				// 2000 gives Count 8000. The cast to int limits this to int range.
				Count = (int)(InStream.Length - InStream.Position);
			}

			// The returned estimate is discarded on the stream path, because output goes to
			// OutStream with no caller buffer to check. The call still lets a subclass prepare for
			// or reject the given size.
			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoEncrypt);

			// This must be set after PrepareForOperation, which clears both fields. From here on
			// WriteToOutput sends data to OutStream instead of FOutput.
			FOutputStream = OutStream;
			FOutputIsStream = true;

			EncryptInit();
			try
			{
				while (Count > 0)
				{
					// Data is fed in chunks of at most 4096 bytes. For example, Count 10000 gives
					// reads of 4096, 4096 and 1808.
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, Count));
					// A read of zero bytes means the stream ended early. The loop stops and the
					// operation is finished with whatever data was fed.
					if (I <= 0)
					{
						break;
					}
					EncryptUpdate(Buffer, 0, I);
					Count = (int)(Count - I);
				}
			}
			finally
			{
				EncryptFinal();
			}
		}

		/// <summary>
		/// Reads data from the input stream, decrypts it and writes the decrypted
		/// data to the output stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// Count parameter is 0, the data is read until the end of the input stream
		/// is reached; a specific length can also be passed to the Count parameter.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="OutStream">Output stream to write decrypted data into.</param>
		/// <param name="Count">Number of bytes to process.</param>
		public void Decrypt(
			Stream InStream,
			Stream OutStream,
			[Optional, DefaultParameterValue(0)] int Count)
		{
			int I;
			byte[] Buffer = new byte[4096];

			if (!SupportsEncryption)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}

			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoDecrypt);

			FOutputStream = OutStream;
			FOutputIsStream = true;

			DecryptInit();
			try
			{
				while (Count > 0)
				{
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, Count));
					if (I <= 0)
					{
						break;
					}
					DecryptUpdate(Buffer, 0, I);
					Count = (int)(Count - I);
				}
			}
			finally
			{
				DecryptFinal();
			}
		}


		/// <summary>
		/// Reads data from the input stream, signs it and writes the signature
		/// data to the output stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// Count parameter is 0, the data is read until the end of the input stream
		/// is reached; a specific length can also be passed to the Count parameter.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="OutStream">Output stream to write the signature into.</param>
		/// <param name="Count">Number of bytes to process.</param>
		public void Sign(
			Stream InStream,
			Stream OutStream,
			[Optional, DefaultParameterValue(0)] int Count)
		{
			int I;
			byte[] Buffer = new byte[4096];

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}

			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoSign);

			FOutputStream = OutStream;
			FOutputIsStream = true;

			SignInit(false);
			try
			{
				while (Count > 0)
				{
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, Count));
					if (I <= 0)
					{
						break;
					}
					SignUpdate(Buffer, 0, I);
					Count = (int)(Count - I);
				}
			}
			finally
			{
				I = 0;
				byte[] EmptyOut = EmptyBuffer;
				SignFinal(ref EmptyOut, 0, ref I);
			}
		}

		/// <summary>
		/// Reads data from the input stream, signs it detached and writes the signature
		/// data to the output stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// Count parameter is 0, the data is read until the end of the input stream
		/// is reached; a specific length can also be passed to the Count parameter.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="OutStream">Output stream to write the signature into.</param>
		/// <param name="Count">Number of bytes to process.</param>
		public void SignDetached(
			Stream InStream,
			Stream OutStream,
			[Optional, DefaultParameterValue(0)] int Count)
		{
			int I;
			byte[] Buffer = new byte[4096];

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsSecret)
			{
				throw new EElBuiltInCryptoProviderError("Secret key not found");
			}

			PrepareForOperation();

			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}

			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoSignDetached);

			FOutputStream = OutStream;
			FOutputIsStream = true;

			SignInit(true);
			try
			{
				while (Count > 0)
				{
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, Count));
					if (I <= 0)
					{
						break;
					}
					SignUpdate(Buffer, 0, I);
					Count = (int)(Count - I);
				}
			}
			finally
			{
				// The signature goes to OutStream through the stream path, so SignFinal gets an
				// empty buffer with size zero, as in the attached stream Sign.
				I = 0;
				byte[] EmptyOut = EmptyBuffer;
				SignFinal(ref EmptyOut, 0, ref I);
			}
		}

		/// <summary>
		/// Reads data from the input stream, verifies the signature and writes the
		/// original data to the output stream.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// Count parameter is 0, the data is read until the end of the input stream
		/// is reached; a specific length can also be passed to the Count parameter.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="OutStream">Output stream to write original data into.</param>
		/// <param name="Count">Number of bytes to process.</param>
		public int Verify(
			Stream InStream,
			Stream OutStream,
			[Optional, DefaultParameterValue(0)] int Count)
		{
			int I;
			int Result;
			byte[] Buffer = new byte[4096];

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			PrepareForOperation();

			if (Count == 0)
			{
				Count = (int)(InStream.Length - InStream.Position);
			}

			EstimateOutputSize(null, 0, Count, TSBBuiltInPublicKeyOperation.pkoVerify);

			FOutputStream = OutStream;
			FOutputIsStream = true;

			VerifyInit(false, null, 0, 0);
			try
			{
				while (Count > 0)
				{
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, Count));
					if (I <= 0)
					{
						break;
					}
					VerifyUpdate(Buffer, 0, I);
					Count = (int)(Count - I);
				}
			}
			finally
			{
				Result = VerifyFinal();
			}
			return Result;
		}

		/// <summary>
		/// Reads data from the input stream and the signature from the signature stream,
		/// and verifies the signature.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the 
		/// InCount or SigCount parameter is 0, the data is read until the end of the respective stream
		/// is reached; a specific length can also be passed to these parameters.
		/// </para>
		/// <para>
		/// Before using, please initialize the Key property with the correct key.
		/// </para>
		/// <para>
		/// Please see also the general usage topic for this class.
		/// </para>
		/// </remarks>
		/// <param name="InStream">Input stream to read data from.</param>
		/// <param name="SigStream">Signature stream.</param>
		/// <param name="InCount">Number of bytes to process.</param>
		/// <param name="SigCount">Signature length.</param>
		public int VerifyDetached(
			Stream InStream,
			Stream SigStream,
			[Optional, DefaultParameterValue(0)] int InCount,
			[Optional, DefaultParameterValue(0)] int SigCount)
		{
			int I;
			byte[] Buffer = new byte[4096];
			byte[] Signature = null;
			int Result;

			if (!SupportsSigning)
			{
				throw new EElBuiltInCryptoProviderError(
					"Unsupported operation");
			}

			if ((FKeyMaterial == null) || !FKeyMaterial.IsPublic)
			{
				throw new EElBuiltInCryptoProviderError("Public key not found");
			}

			PrepareForOperation();

			if (InCount == 0)
			{
				// A count of zero for either stream means the rest of that stream from its current
				// position, which needs a seekable stream.
				InCount = (int)(InStream.Length - InStream.Position);
			}

			if (SigCount == 0)
			{
				SigCount = (int)(SigStream.Length - SigStream.Position);
			}

			// The whole signature is read into memory in one call, because VerifyInit needs it
			// complete before any data is fed. Only one Read is made, so a stream that returns
			// fewer than SigCount bytes leaves the tail of the array at zero.
			SetLength(ref Signature, SigCount);
			SigStream.Read(Signature, 0, SigCount);

			// The signature array is passed from index 0 with SigCount bytes, the full buffer
			// filled above.
			VerifyInit(true, Signature, 0, SigCount);
			try
			{
				while (InCount > 0)
				{
					I = InStream.Read(Buffer, 0, (int)Math.Min(Buffer == null ? 0 : Buffer.Length, InCount));
					if (I <= 0)
					{
						break;
					}
					VerifyUpdate(Buffer, 0, I);
					InCount = (int)(InCount - I);
				}
			}
			finally
			{
				Result = VerifyFinal();
				// Dropping the reference lets the signature copy be collected once verification
				// has finished.
				Signature = null;
			}

			return Result;
		}


		/// <summary>
		/// Estimates the size of the output.
		/// </summary>
		/// <remarks>
		/// The method takes the data to be passed to a subsequent cryptographic
		/// operation, and estimates its size in the end of the operation. Call this
		/// method before calling any processing method to know exactly how much
		/// memory is required for processing.
		/// </remarks>
		/// <param name="InBuffer">Buffer to process data from.</param>
		/// <param name="InIndex">The first character position from which the data will be processed.</param>
		/// <param name="InSize">The number of bytes in the Buffer to process.</param>
		/// <param name="Operation">Cryptographic primitive which will process data after the estimation.</param>
		/// <returns>An estimated size of the output.</returns>
		public virtual long EstimateOutputSize(
			byte[] InBuffer,
			long InIndex,
			long InSize,
			TSBBuiltInPublicKeyOperation Operation)
		{
			// Subclasses must override this. The buffer and stream methods all call it with their
			// operation type, and the stream forms pass a null buffer with only a size.
			throw new EElBuiltInCryptoProviderError(
				"Unsupported operation");
		}

		/// <summary>
		/// Estimates the size of the output.
		/// </summary>
		/// <remarks>
		/// The method takes the data to be passed to a subsequent cryptographic
		/// operation, and estimates its size in the end of the operation. Call this
		/// method before calling any processing method to know exactly how much
		/// memory is required for processing.
		/// </remarks>
		/// <param name="InSize">The number of bytes to process.</param>
		/// <param name="Operation">Cryptographic primitive which will process data after the estimation.</param>
		/// <returns>An estimated size of the output.</returns>
		public virtual long EstimateOutputSize(long InSize, TSBBuiltInPublicKeyOperation Operation)
		{
			// B is set to an empty array rather than null, so subclasses that index or measure
			// InBuffer get a valid zero-length array.
			byte[] B = null;
			SetLength(ref B, 0);
			return EstimateOutputSize(B, 0, InSize, Operation);
		}


		/// <summary>
		/// Subclasses override this to return their own metaclass, so factory code can create the
		/// concrete type from an instance.
		/// </summary>
		public virtual MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		/// <summary>
		/// Returns the description of the current class.
		/// </summary>
		protected static string GetDescription()
		{
			return MetaClass.instance.GetDescription();
		}

		/// <summary>
		/// Returns the name of the algorithm implemented by the current class.
		/// </summary>
		protected static string GetName()
		{
			return MetaClass.instance.GetName();
		}

		/// <summary>
		/// Returns true if the given algorithm is implemented by the current class.
		/// </summary>
		protected static bool IsAlgorithmSupported(byte[] OID)
		{
			return MetaClass.instance.IsAlgorithmSupported(OID);
		}

		/// <summary>
		/// Returns true if the given algorithm is implemented by the current class.
		/// </summary>
		protected static bool IsAlgorithmSupported(int Alg)
		{
			return MetaClass.instance.IsAlgorithmSupported(Alg);
		}



		/// <summary>
		/// This is metaclass for TElBuiltInPublicKeyCrypto.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// One shared instance backs every static helper of this class. A subclass with its own
			/// metaclass must expose it through its own static members, because the static helpers
			/// here always read this instance.
			/// </summary>
			internal static readonly TElBuiltInPublicKeyCrypto.MetaClass instance = new TElBuiltInPublicKeyCrypto.MetaClass();
			protected internal MetaClass()
			{
			}


			/// <summary>
			/// Returns a singleton instance of the MetaClass class.
			/// </summary>
			public static TElBuiltInPublicKeyCrypto.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			/// <summary>
			/// Returns the actual type of the class for which this metaclass
			/// instance is created.
			/// </summary>
			public virtual Type ActualType
			{
				get
				{
					return typeof(TElBuiltInPublicKeyCrypto);
				}
			}


			/// <summary>
			/// Instantiates the class for which this metaclass instance is created and
			/// name it an instance of a certain class.
			/// </summary>
			public virtual object @new()
			{
				return new TElBuiltInPublicKeyCrypto();
			}



			/// <summary>
			/// Instantiates the class for which this metaclass instance is created and
			/// name it an instance of a certain class.
			/// </summary>

			public virtual object @new(int Alg)
			{
				// These overloads build the instance from an algorithm number or an object
				// identifier, so the class needs constructors that take those arguments.
				return new TElBuiltInPublicKeyCrypto(Alg);
			}



			/// <summary>
			/// Instantiates the class for which this metaclass instance is created and
			/// name it an instance of a certain class.
			/// </summary>

			public virtual object @new(byte[] OID)
			{
				return new TElBuiltInPublicKeyCrypto(OID);
			}



			/// <summary>
			/// Returns the description of a certain class.
			/// </summary>
			protected internal virtual string GetDescription()
			{
				// This base class describes itself as not meant to be created directly. Its name
				// is "Empty" and it reports no algorithm as supported.
				return "Base class for public key encryption. Do not instantiate.";
			}

			/// <summary>
			/// Returns the name of the algorithm implemented by a certain class.
			/// </summary>
			protected internal virtual string GetName()
			{
				return "Empty";
			}

			/// <summary>
			/// Checks if a certain algorithm is implemented by a certain class.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(byte[] OID)
			{
				return false;
			}


			/// <summary>
			/// Checks if a certain algorithm is implemented by a certain class.
			/// </summary>
			protected internal virtual bool IsAlgorithmSupported(int Alg)
			{
				return false;
			}

		}

	}
}
