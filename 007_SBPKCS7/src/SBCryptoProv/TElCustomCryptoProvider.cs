/*
 * Defines the abstract base for a cryptography provider. Derived classes supply key handling,
 * random generation and the Init/Update/Final steps for encryption, decryption, signing,
 * verification and hashing. The base class builds one-shot Encrypt, Decrypt, Sign, Verify,
 * VerifyDetached and Hash helpers on top of those steps. Each helper opens a context with an Init
 * method, feeds it through Update and Final, and hands it to ReleaseCryptoContext in a finally
 * block. The constructor builds the options object and calls Init, and Dispose frees the options
 * and calls Deinit. A nested MetaClass singleton lets a provider type be registered as the default
 * through SBCryptoProvDefault.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/*
 * TElCryptoProvider
 * This abstract class represents generic cryptography provider.
 * The inherited components implement specific low-level cryptography algorithms and
 * primitives.
 */


using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SBConstants;
using SBUtils;
using SBCryptoProv;
using SBCryptoProvUtils;
using SBMath;
using System.Runtime.CompilerServices;


namespace SBCryptoProv
{
	/// <summary>
	/// Abstract provider whose subclasses must implement every abstract member below; the virtual
	/// capability queries default to "not supported" and the property and instancing methods
	/// default to throwing EElCryptoProviderError.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoProvider : TSBControlBase
	{
		/// <summary>
		/// Stored only through the CryptoProviderManager property; nothing in this class reads it.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		/// <summary>
		/// Declared for progress reporting, but no member of this class reads or raises it.
		/// </summary>
		protected TSBMathProgressFunc FOnProgress;
		/// <summary>
		/// Holds the combined delegate list built by the OnCreateObject accessors; DoCreateObject
		/// invokes it.
		/// </summary>
		protected TSBCryptoProviderObjectEvent FOnCreateObject;
		protected TSBCryptoProviderObjectEvent FOnDestroyObject;
		/// <summary>
		/// Created by CreateOptions in the constructor, exposed read-only through Options, and
		/// freed in Dispose(true).
		/// </summary>
		protected TElCustomCryptoProviderOptions FOptions;
		/// <summary>
		/// Set to true by the constructor; the Enabled setter stores the value and no member of
		/// this class checks it.
		/// </summary>
		protected bool FEnabled;
		/// <summary>
		/// Guards Dispose so the options are freed and Deinit runs at most once.
		/// </summary>
		protected bool FDisposed;

		/// <summary>
		/// Overloads come in pairs: one takes a numeric algorithm identifier, the other an OID with
		/// its encoded parameters.
		/// </summary>
		public abstract int GetAlgorithmClass(int Algorithm);

		public abstract int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams);

		public abstract TElCustomCryptoKey CreateKey(int Algorithm, int Mode, TElCPParameters Params = null);

		public abstract TElCustomCryptoKey CreateKey(byte[] AlgOID, byte[] AlgParams, TElCPParameters Params = null);

		public abstract TElCustomCryptoKey CloneKey(TElCustomCryptoKey Key);

		public abstract void ReleaseKey(ref TElCustomCryptoKey Key);

		public abstract void DeleteKey(ref TElCustomCryptoKey Key);

		/// <summary>
		/// Takes the encrypted key material as a slice (EncKey, EncKeyStartIndex, EncKeySize)
		/// together with the algorithm that wrapped it, the unwrapping Key, and the algorithm of
		/// the key to produce.
		/// </summary>
		public abstract TElCustomCryptoKey DecryptKey(byte[] EncKey, int EncKeyStartIndex, int EncKeySize, byte[] EncKeyAlgOID,
			byte[] EncKeyAlgParams, TElCustomCryptoKey Key, byte[] KeyAlgOID, byte[] KeyAlgParams, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoKeyStorage CreateKeyStorage(bool Persistent, TElCPParameters Params = null);

		public abstract void ReleaseKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage);

		public abstract void DeleteKeyStorage(ref TElCustomCryptoKeyStorage KeyStorage);

		/// <summary>
		/// Returns a context that later goes to EncryptUpdate and EncryptFinal and must end in
		/// ReleaseCryptoContext, as the Encrypt helpers do.
		/// </summary>
		public abstract TElCustomCryptoContext EncryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext EncryptInit(byte[] AlgOID, byte[] AlgParams, int Mode,
			TElCustomCryptoKey Key, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext DecryptInit(int Algorithm, int Mode, TElCustomCryptoKey Key,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext DecryptInit(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext SignInit(int Algorithm, TElCustomCryptoKey Key, bool Detached,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext SignInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		/// <summary>
		/// The signature slice is given up front; the Verify helpers pass null, 0, 0 here, and
		/// VerifyDetached passes the caller's signature.
		/// </summary>
		public abstract TElCustomCryptoContext VerifyInit(int Algorithm, TElCustomCryptoKey Key, byte[] SigBuffer,
			int SigStartIndex, int SigSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext VerifyInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key,
			byte[] SigBuffer, int SigStartIndex, int SigSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		/// <summary>
		/// The helpers pass OutSize in as the room left in OutBuffer from OutStartIndex and read it
		/// back as the count written, so overrides must keep that meaning for the helpers' offset
		/// arithmetic to hold.
		/// </summary>
		public abstract void EncryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void DecryptUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void SignUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer,
			int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void VerifyUpdate(TElCustomCryptoContext Context, byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer,
			int OutStartIndex, ref int OutSize, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void EncryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex,
			ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void DecryptFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex,
			ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void SignFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex,
			ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		/// <summary>
		/// Returns an int result code, which Verify and VerifyDetached hand straight back to their
		/// callers.
		/// </summary>
		public abstract int VerifyFinal(TElCustomCryptoContext Context, ref byte[] Buffer, int StartIndex,
			ref int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext HashInit(int Algorithm, TElCustomCryptoKey Key,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract TElCustomCryptoContext HashInit(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		/// <summary>
		/// Produces the digest as a new array instead of writing into a caller buffer, so Hash
		/// needs no sizing step.
		/// </summary>
		public abstract byte[] HashFinal(TElCustomCryptoContext Context, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		public abstract void HashUpdate(TElCustomCryptoContext Context, byte[] Buffer, int StartIndex, int Size,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null);

		// key and cipher stuff - release self-generated instances (created
		// using encrypt/decrypt/sign/verifyinit)
		public abstract void ReleaseCryptoContext(ref TElCustomCryptoContext Context);

		// random stuff
		public abstract void RandomInit(byte[] BaseData, int BaseStartIndex, int BaseDataSize, TElCPParameters Params = null);

		/// <summary>
		/// Adds Data[DataStartIndex .. DataStartIndex+DataSize) to the generator state set up by
		/// RandomInit.
		/// </summary>
		public abstract void RandomSeed(byte[] Data, int DataStartIndex, int DataSize);

		/// <summary>
		/// Fills Size bytes of Buffer starting at StartIndex.
		/// </summary>
		public abstract void RandomGenerate(ref byte[] Buffer, int StartIndex, int Size);

		/// <summary>
		/// Overload that returns a single generated integer bounded by MaxValue instead of filling
		/// a buffer.
		/// </summary>
		public abstract int RandomGenerate(int MaxValue); 

		/// <summary>
		/// Only the Disposing == true path frees options, calls Deinit and marks the object
		/// disposed; a call with false goes straight to base.Dispose and leaves FDisposed false, so
		/// a later Dispose(true) still cleans up.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
				try
				{
					if (Disposing)
					{
						// FreeAndNil takes a ref object, so the field is routed through an object
						// local and the result is cast back into FOptions.
						object Options = FOptions;
						SBUtils.__Global.FreeAndNil(ref Options);
						FOptions = Options as TElCustomCryptoProviderOptions;

						// Runs after the options are freed, so a Deinit override must not rely on
						// FOptions.
						this.Deinit();

						FDisposed = true;
					}
				}
				finally
				{
					// Placed in finally so the base class is disposed even if Deinit throws.
					base.Dispose(Disposing);
				}
		}


		/// <summary>
		/// Passes this provider as the sender and does nothing when no handler is attached.
		/// </summary>
		protected void DoCreateObject(object Obj)
		{
			if (FOnCreateObject != null)
				FOnCreateObject(this, Obj);
		}

		protected void DoDestroyObject(object Obj)
		{
			if (FOnDestroyObject != null)
				FOnDestroyObject(this, Obj);
		}

		/// <summary>
		/// Virtual factory called from the constructor; an override can return a derived options
		/// type, which is then reachable through Options.
		/// </summary>
		protected virtual TElCustomCryptoProviderOptions CreateOptions()
		{
			TElCustomCryptoProviderOptions result = new TElCustomCryptoProviderOptions();
			return result;
		}

		/// <summary>
		/// Custom accessors keep the delegate in the protected field FOnCreateObject, so derived
		/// classes and DoCreateObject can reach the combined list directly.
		/// </summary>
		public event TSBCryptoProviderObjectEvent OnCreateObject
		{
			add
			{
				FOnCreateObject = (TSBCryptoProviderObjectEvent)Delegate.Combine(FOnCreateObject, value);
			}
			remove
			{
				FOnCreateObject = (TSBCryptoProviderObjectEvent)Delegate.Remove(FOnCreateObject, value);
			}
		}

		public event TSBCryptoProviderObjectEvent OnDestroyObject
		{
			add
			{
				FOnDestroyObject = (TSBCryptoProviderObjectEvent)Delegate.Combine(FOnDestroyObject, value);
			}
			remove
			{
				FOnDestroyObject = (TSBCryptoProviderObjectEvent)Delegate.Remove(FOnDestroyObject, value);
			}
		}

		/// <summary>
		/// Read-only; the options instance is fixed at construction and replaced only with the
		/// freed result during Dispose.
		/// </summary>
		public TElCustomCryptoProviderOptions Options
		{
			get
			{
				return FOptions;
			}
		}

		public bool Enabled
		{
			get
			{
				return FEnabled;
			}
			set
			{
				FEnabled = value;
			}
		}

		/// <summary>
		/// Setter stores the manager reference only; it does not register this provider with the
		/// manager.
		/// </summary>
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			set
			{
				FCryptoProviderManager = value;
			}
		}

		/// <summary>
		/// CreateOptions and Init are virtual and run here before any derived constructor body, so
		/// overrides cannot rely on fields a derived constructor sets.
		/// </summary>
		public TElCustomCryptoProvider()
			: base()
		{
			FOptions = CreateOptions();
			FEnabled = true; Init();
			FDisposed = false;
		}

		public virtual void Init()
		{
		} 

		public virtual void Deinit()
		{
		} 

		/// <summary>
		/// Base version always throws; providers that support a shared instance override it.
		/// </summary>
		public virtual TElCustomCryptoProvider GetDefaultInstance()
		{
			throw new EElCryptoProviderError("Failed to instantiate the type");
		}

		/// <summary>
		/// Base version always throws; a provider that can be copied must override it.
		/// </summary>
		public virtual TElCustomCryptoProvider Clone()
		{
			throw new EElCryptoProviderError("Failed to instantiate the type");
		}

		/// <summary>
		/// Returns false for every input, so a provider that does not override it reports nothing
		/// as supported.
		/// </summary>
		public virtual bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			return false;
		}

		public virtual bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			return false;
		}

		public virtual bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			return false;
		}

		public virtual bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			return false;
		}

		/// <summary>
		/// Base version throws with the numeric algorithm in the message; the OID overload below
		/// formats the OID through OIDToStr instead.
		/// </summary>
		public virtual byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
		{
			throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", Algorithm));
		}

		public virtual byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
		{
			throw new EElCryptoProviderError(string.Format("Unsupported algorithm ({0})", SBUtils.__Global.OIDToStr(AlgOID)));
		}

		/// <summary>
		/// Base version always throws, whatever Default is, so a provider with properties must
		/// override both the getter and SetProviderProp.
		/// </summary>
		public virtual byte[] GetProviderProp(byte[] PropID, byte[] Default = null)
		{
			throw new EElCryptoProviderError(string.Format("Unsupported property ({0})", PropID));
		}

		public virtual void SetProviderProp(byte[] PropID, byte[] Value)
		{
			throw new EElCryptoProviderError(string.Format("Unsupported property ({0})", PropID));
		}

		/// <summary>
		/// With a null OutBuffer only a size estimate is made: the context is opened,
		/// EstimateOutputSize answers for InSize, and the context is released with no data
		/// processed.
		/// </summary>
		public virtual void Encrypt(int Algorithm, int Mode, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.EncryptInit(Algorithm, Mode, Key, Params);

			try
			{
				// Callers query first with OutBuffer null, allocate OutSize bytes, then call again
				// with the buffer to get the real output.
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					// Size starts as the full capacity; Update sets it to the bytes it wrote.
					int Size = OutSize;
					this.EncryptUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					// Advances past the Update output and shrinks OutSize to the remaining room,
					// so Final writes after it without overrunning; with capacity 100, 96 bytes
					// from Update leave OutSize = 4 at index +96.
					OutputStartIndex += Size;
					OutSize -= Size;

					this.EncryptFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					// Final set OutSize to its own byte count; adding Size gives the total, 4 + 96
					// = 100 in that example.
					OutSize += Size;
				}
			}
			finally
			{
				// Runs on both the estimation path and the processing path, including when Update
				// or Final throws.
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// Same flow as the numeric overload, with the algorithm named by OID and encoded
		/// parameters.
		/// </summary>
		public virtual void Encrypt(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key,
			byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.EncryptInit(AlgOID, AlgParams, Mode, Key, Params);

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.EncryptUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;

					this.EncryptFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// Mirrors Encrypt step for step with the Decrypt stages, including the null-buffer size
		/// query and the capacity-then-count use of OutSize.
		/// </summary>
		public virtual void Decrypt(int Algorithm, int Mode, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.DecryptInit(Algorithm, Mode, Key, Params);

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.DecryptUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;

					this.DecryptFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		public virtual void Decrypt(byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key,
			byte[] InBuffer, int InStartIndex, int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.DecryptInit(AlgOID, AlgParams, Mode, Key, Params);

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.DecryptUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;

					this.DecryptFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// Mirrors Encrypt with the Sign stages; Detached is passed only to SignInit, and the
		/// helper's handling of the output does not depend on it.
		/// </summary>
		public virtual void Sign(int Algorithm, TElCustomCryptoKey Key, bool Detached, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.SignInit(Algorithm, Key, Detached, Params);

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.SignUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;
					this.SignFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		public virtual void Sign(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, bool Detached, byte[] InBuffer, int InStartIndex,
			int InSize, ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.SignInit(AlgOID, AlgParams, Key, Detached, Params);

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.SignUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;

					this.SignFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}

			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// Opens a verify context with no separate signature, so the input alone is verified and
		/// any recovered data lands in OutBuffer.
		/// </summary>
		public virtual int Verify(int Algorithm, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.VerifyInit(Algorithm, Key, null, 0, 0, Params);

			int Result;

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
					// The size-query path performs no verification and returns the fixed code 3.
					Result = 3;
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;

					// The result code comes from VerifyFinal; OutSize is then raised by the Update
					// byte count as in Encrypt.
					Result = this.VerifyFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}

			return Result;
		}

		public virtual int Verify(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.VerifyInit(AlgOID, AlgParams, Key, null, 0, 0, Params);

			int Result;

			try
			{
				if (OutBuffer == null)
				{
					OutSize = (int)Context.EstimateOutputSize(InSize);
					Result = 3;
				}
				else
				{
					int OutputStartIndex = OutStartIndex;
					int Size = OutSize;
					this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref OutBuffer, OutputStartIndex, ref Size, Params);
					OutputStartIndex += Size; OutSize -= Size;
					Result = this.VerifyFinal(Context, ref OutBuffer, OutputStartIndex, ref OutSize, Params);
					OutSize += Size;
				}
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}

			return Result;
		}

		/// <summary>
		/// Verifies InBuffer against the separately supplied signature slice, which goes to
		/// VerifyInit; no output buffer is exposed to the caller.
		/// </summary>
		public virtual int VerifyDetached(int Algorithm, TElCustomCryptoKey Key, byte[] InBuffer, int InStartIndex, int InSize,
			byte[] SigBuffer, int SigStartIndex, int SigSize, TElCPParameters Params = null,
			TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.VerifyInit(Algorithm, Key, SigBuffer, SigStartIndex, SigSize, Params);
			try
			{
				int Size = 0;
				byte[] FinalBuffer = null;
				// The first call passes a null buffer and Size 0, then FinalBuffer is sized to the
				// Size that came back and the same input is passed again with that buffer.
				this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref FinalBuffer, 0, ref Size, Params);
				SBUtils.__Global.SetLength(ref FinalBuffer, Size);
				this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref FinalBuffer, 0, ref Size, Params);

				// The same two-step sizing is repeated for VerifyFinal, starting from a null
				// buffer and zero size.
				Size = 0;
				FinalBuffer = null;
				VerifyFinal(Context, ref FinalBuffer, 0, ref Size, Params);
				SBUtils.__Global.SetLength(ref FinalBuffer, Size);
				// Only this second VerifyFinal result is returned; the first call's result is
				// discarded.
				return VerifyFinal(Context, ref FinalBuffer, 0, ref Size, Params);
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// OID form of VerifyDetached with the identical two-step sizing sequence for Update and
		/// Final.
		/// </summary>
		public virtual int VerifyDetached(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key,
			byte[] InBuffer, int InStartIndex, int InSize, byte[] SigBuffer, int SigStartIndex, int SigSize,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.VerifyInit(AlgOID, AlgParams, Key, SigBuffer, SigStartIndex, SigSize, Params);
			try
			{
				int Size = 0;
				byte[] FinalBuffer = null;
				this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref FinalBuffer, 0, ref Size, Params);
				SBUtils.__Global.SetLength(ref FinalBuffer, Size);
				this.VerifyUpdate(Context, InBuffer, InStartIndex, InSize, ref FinalBuffer, 0, ref Size, Params);

				Size = 0;
				FinalBuffer = null;
				VerifyFinal(Context, ref FinalBuffer, 0, ref Size, Params);
				SBUtils.__Global.SetLength(ref FinalBuffer, Size);
				return VerifyFinal(Context, ref FinalBuffer, 0, ref Size, Params);
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		/// <summary>
		/// Hashes the single slice Buffer[StartIndex .. StartIndex+Size); Key is passed to HashInit
		/// for keyed algorithms.
		/// </summary>
		public virtual byte[] Hash(int Algorithm, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex, int Size,
			TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.HashInit(Algorithm, Key, Params);
			try
			{
				this.HashUpdate(Context, Buffer, StartIndex, Size, Params);
				byte[] result = this.HashFinal(Context, Params);

				return result;
			}
			finally
			{
				// The digest is already held in result, so releasing the context in finally does
				// not affect the returned array.
				this.ReleaseCryptoContext(ref Context);
			}
		}

		public virtual byte[] Hash(byte[] AlgOID, byte[] AlgParams, TElCustomCryptoKey Key, byte[] Buffer, int StartIndex,
			int Size, TElCPParameters Params = null, TSBProgressFunc ProgressFunc = null, object ProgressData = null)
		{
			TElCustomCryptoContext Context = this.HashInit(AlgOID, AlgParams, Key, Params);
			try
			{
				this.HashUpdate(Context, Buffer, StartIndex, Size, Params);
				byte[] result = this.HashFinal(Context, Params);

				return result;
			}
			finally
			{
				this.ReleaseCryptoContext(ref Context);
			}
		}

		virtual public TElCustomCryptoProvider.MetaClass GetMetaClass()
		{
			return TElCustomCryptoProvider.MetaClass.instance;
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
		{
			/// <summary>
			/// Single shared instance returned by Instance and used by the static SetAsDefault.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();

			virtual public Type ActualType
			{
				get
				{
					return typeof(TElCustomCryptoProvider);
				}
			}

			/// <summary>
			/// Registers the metaclass this is called on, so a derived one that inherits this
			/// registers its own type.
			/// </summary>
			virtual public void SetAsDefault()
			{
				MetaClass D_Result = this;
				D_Result.DoSetAsDefault(this);
			}

			/// <summary>
			/// Base metaclass cannot create an instance because the provider class is abstract;
			/// derived metaclasses override this to construct their type.
			/// </summary>
			virtual public Object @new()
			{
				throw new Exception("Abstract Class");
			}

			protected internal void DoSetAsDefault(TElCustomCryptoProvider.MetaClass Value)
			{
				// Stores the metaclass as the default provider type in SBCryptoProvDefault.
				SBCryptoProvDefault.__Global.SetDefaultCryptoProviderType(Value);
			}

			public static TElCustomCryptoProvider.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			protected internal MetaClass()
			{
			}
		}

		/// <summary>
		/// Registers the base metaclass instance; a derived provider needs its own static to
		/// register its own type.
		/// </summary>
		public static void SetAsDefault()
		{
			TElCustomCryptoProvider.MetaClass.instance.SetAsDefault();
		}

		/// <summary>
		/// Forwards any given metaclass to registration through the shared base instance.
		/// </summary>
		protected static void DoSetAsDefault(TElCustomCryptoProvider.MetaClass Value)
		{
			TElCustomCryptoProvider.MetaClass.instance.DoSetAsDefault(Value);
		}
	}

}
