/*
 * Holds a public-key object on top of a crypto-provider key (FKey): it chooses the provider, wraps
 * load and save for streams, and runs key generation either directly or on a worker thread. Most
 * format-specific members throw "Unsupported operation" here, so concrete key types override them.
 * Async generation follows this order: BeginGenerate sets FBusy and starts the worker.
 * OnThreadTerminate records the result and sets FAsyncOperationFinished. EndGenerate or
 * CancelAsyncOperation waits on that flag and clears FBusy. While FBusy is set, Generate, the
 * Prepare methods and the handler setter refuse to run.
 */
using System;
using System.IO;
using System.Threading;
namespace SBPublicKeyCrypto
{
	public partial class TElPublicKeyMaterial : SBCustomCrypto.TElKeyMaterial
	{
		public class MetaClass  
		{
			protected internal MetaClass()
			{
			}


			internal static readonly MetaClass instance = new MetaClass();
			
			public static MetaClass Instance
			{
				get { return instance; }
			}
			
			virtual public Type ActualType { get { return typeof(TElPublicKeyMaterial); } }
			
			/// <summary>
			/// A null Prov falls back to the default provider of the default manager, so the limit
			/// then comes from that provider's options.
			/// </summary>
			public int GetMaxPublicKeySize(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				if (Prov == null)
					Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
				return Prov.Options.MaxPublicKeySize;
			}
			
			
			virtual public object @new()
			{
				return new TElPublicKeyMaterial();
			}

			virtual public object @new(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Manager, Prov);
			}

			virtual public object @new(SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElPublicKeyMaterial(Prov);
			}

		}
		
		
		/// <summary>
		/// True from BeginGenerate until EndGenerate or CancelAsyncOperation returns.
		/// </summary>
		protected internal bool FBusy;
		protected internal SBCryptoProv.TElCustomCryptoProvider FProvider;
		protected internal SBCryptoProv.TElCustomCryptoProviderManager FProviderManager;
		protected internal TSBKeyStoreFormat FStoreFormat;
		protected internal bool FAsyncOperationFinished;
		protected internal bool FAsyncOperationSucceeded;
		protected internal string FAsyncOperationError;
		protected internal TSBAsyncOperationFinishedEvent FOnAsyncOperationFinished;
		/// <summary>
		/// Only set while a generation thread is running; OnThreadTerminate sets it back to null.
		/// </summary>
		protected internal SBThreading.TElThread FWorkingThread;
		/// <summary>
		/// Skips leading tab, LF, CR and space bytes, then checks that "-----BEGIN" starts there.
		/// Example: "  -----BEGIN X" with Start 0 and Size 14 gives Ptr 2, and 2+10 &lt; 14 holds,
		/// so the text is compared. The strict "&lt;" means at least one byte must follow the
		/// marker.
		/// </summary>
		protected internal bool IsPEM(byte[] Buffer, int Start, int Size)
		{
			int Ptr = Start;
			while ((Ptr < Start + Size) && ((Buffer[Ptr] == 9) || (Buffer[Ptr] == 10) || (Buffer[Ptr] == 13) || (Buffer[Ptr] == 32)))
				Ptr++;
			return (Ptr + "-----BEGIN".Length < Start + Size) && (SBUtils.__Global.CompareMem(SBUtils.__Global.BytesOfString("-----BEGIN"), 0, Buffer, Ptr, "-----BEGIN".Length));
		}
		
		/// <summary>
		/// Generation goes through this method from both Generate and the worker thread; this base
		/// version only throws.
		/// </summary>
		protected internal virtual void InternalGenerate(int Bits)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Runs when the worker thread ends. The result and error are copied and
		/// FAsyncOperationFinished is set before the handler is called, so the handler may call
		/// EndGenerate or CancelAsyncOperation to collect the result.
		/// </summary>
		protected internal void OnThreadTerminate(object Sender)
		{
			FAsyncOperationSucceeded = ((TElPublicKeyMaterialWorkingThread)FWorkingThread).Success;
			FAsyncOperationError = ((TElPublicKeyMaterialWorkingThread)FWorkingThread).ErrorMessage;
			bool Succeeded = FAsyncOperationSucceeded;
			FWorkingThread = null;
			FAsyncOperationFinished = true;
			if (FOnAsyncOperationFinished != null)
				FOnAsyncOperationFinished(this, Succeeded);
		}
		
		protected override void Dispose(bool Disposing)
		{
			if (Disposing)
			{
				try
				{
					if (!em && (FKey != null))
						FProvider.ReleaseKey(ref FKey);
					
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		
		protected internal uint GetKeyHandle()
		{
			// The handle is kept as a key property; GetIntegerPropFromBuffer reads it back, and
			// EmptyBuffer is passed to GetKeyProp as the default.
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, SBUtils.__Global.EmptyBuffer), 0);
		}
		
		protected internal void SetKeyHandle(uint Value)
		{
			// The uint is cast to int for storage and cast back on read, so values above
			// int.MaxValue keep their bit pattern.
			byte[] temp = SBCryptoProvUtils.__Global.GetBufferFromInteger((int)Value);
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_KEY_HANDLE, temp);
		}
		
		protected internal uint GetSessionHandle()
		{
			return (uint)SBCryptoProvUtils.__Global.GetIntegerPropFromBuffer(FKey.GetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE, SBUtils.__Global.EmptyBuffer), 0);
		}
		
		protected internal void SetSessionHandle(uint Value)
		{
			byte[] temp = SBCryptoProvUtils.__Global.GetBufferFromInteger((int)Value);
			FKey.SetKeyProp(SBCryptoProv.__Global.SB_KEYPROP_PKCS11_SESSION_HANDLE, temp);
		}
		
		/// <summary>
		/// The base material never reports itself valid.
		/// </summary>
		protected override bool GetValid()
		{
			return false;
		}
		
		protected internal bool GetIsPublicKey()
		{
			if (FKey != null)
				return FKey.IsPublic;
			else
				return false;
		}
		
		protected internal bool GetIsSecretKey()
		{
			if (FKey != null)
				return FKey.IsSecret;
			else
				return false;
		}
		
		protected override bool GetExportable()
		{
			if (FKey != null)
				return FKey.IsExportable;
			else
				return false;
		}
		
		/// <summary>
		/// A new handler is ignored while an async operation is pending, though the
		/// OnAsyncOperationFinished event accessors do not make this check.
		/// </summary>
		protected internal void SetOnAsyncOperationFinished(TSBAsyncOperationFinishedEvent Value)
		{
			if (FBusy)
				return ;
			FOnAsyncOperationFinished = Value;
		}

		/// <summary>
		/// If no worker thread has finished, the key itself is asked, which covers preparation
		/// started through PrepareForEncryption or PrepareForSigning; FKey must then be non-null.
		/// </summary>
		protected internal virtual bool GetAsyncOperationFinished()
		{
			bool result = FAsyncOperationFinished;
			if (!result)
				result = FKey.AsyncOperationFinished();
			return result;
		}
		
		/// <summary>
		/// A null Prov is replaced by the default manager's default provider; FProviderManager
		/// stays unset here.
		/// </summary>
		public TElPublicKeyMaterial(SBCryptoProv.TElCustomCryptoProvider Prov)
			: base()
		{
			if (Prov == null)
				Prov = SBCryptoProvManager.__Global.DefaultCryptoProviderManager().DefaultCryptoProvider;
			FProvider = Prov;
			FKey = null;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FAsyncOperationError = "";
			FWorkingThread = null;
		}
		
		/// <summary>
		/// Only when Prov is null is the manager consulted, and it becomes the default manager if
		/// it is also null. When Prov is given, Manager is stored exactly as passed, including
		/// null.
		/// </summary>
		public TElPublicKeyMaterial(SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			: base()
		{
			if (Prov == null)
			{
				if (Manager == null)
					Manager = SBCryptoProvManager.__Global.DefaultCryptoProviderManager();
				Prov = Manager.DefaultCryptoProvider;
			}
			FProvider = Prov;
			FProviderManager = Manager;
			FKey = null;
			FBusy = false;
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FOnAsyncOperationFinished = null;
			FAsyncOperationError = "";
			FWorkingThread = null;
		}
		
		/// <summary>
		/// The current key is released through the old provider. The new key is cloned by its own
		/// provider, which then becomes FProvider.
		/// </summary>
		public override void AssignCryptoKey(SBCryptoProv.TElCustomCryptoKey Key)
		{
			if (FProvider != null && FKey != null)
				FProvider.ReleaseKey(ref FKey);
			FKey = Key.CryptoProvider.CloneKey(Key);
			FProvider = Key.CryptoProvider;
		}

		/// <summary>
		/// Unlike BeginGenerate, a call made while busy returns silently instead of throwing.
		/// </summary>
		public override void Generate(int Bits)
		{
			if (FBusy)
				return ;
			InternalGenerate(Bits);
		}

		public virtual void LoadPublic(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void LoadSecret(byte[] Buffer, int Index, int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void SavePublic(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void SaveSecret(ref byte[] Buffer, int Index, ref int Size)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void LoadParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void SaveParameters(SBAlgorithmIdentifier.TElAlgorithmIdentifier AlgorithmIdentifier)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		/// <summary>
		/// Count 0 means "rest of the stream". Count is replaced by what Read returned, so a short
		/// read passes only the bytes actually read.
		/// </summary>
		public void LoadPublic(Stream Stream, int Count = 0)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] Buf = default(byte[]);
			SBUtils.__Global.SetLength(ref Buf, Count);
			Count = Stream.Read(Buf, 0, Count);
			LoadPublic(Buf, 0, Count);
		}
		
		public void LoadSecret(Stream Stream, int Count = 0)
		{
			if (Count == 0)
				Count = (int)(Stream.Length - Stream.Position);
			byte[] Buf = default(byte[]);
			SBUtils.__Global.SetLength(ref Buf, Count);
			Count = Stream.Read(Buf, 0, Count);
			LoadSecret(Buf, 0, Count);
		}
		
		/// <summary>
		/// The first call passes an empty buffer with Size 0 so that Size can come back with the
		/// needed length. The buffer is then sized to it and the call repeated to fill it.
		/// </summary>
		public virtual void SavePublic(Stream Stream)
		{
			byte[] Buf = default(byte[]);
			int Size = 0;
			SavePublic(ref Buf, 0, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			SavePublic(ref Buf, 0, ref Size);
			Stream.Write(Buf, 0, Size);
		}
		
		public virtual void SaveSecret(Stream Stream)
		{
			byte[] Buf = default(byte[]);
			int Size = 0;
			SaveSecret(ref Buf, 0, ref Size);
			SBUtils.__Global.SetLength(ref Buf, Size);
			SaveSecret(ref Buf, 0, ref Size);
			Stream.Write(Buf, 0, Size);
		}
		
		/// <summary>
		/// Writes the secret form when the key holds a secret part, otherwise the public form.
		/// </summary>
		public override void Save(Stream Stream)
		{
			TElPublicKeyMaterial self = this;
			if (self.SecretKey)
				SaveSecret(Stream);
			else
				SavePublic(Stream);
		}
		
		/// <summary>
		/// Tries the secret form first. If that throws for any reason, the stream is moved back to
		/// where it started and the public form is read. An exception from LoadPublic is passed on
		/// to the caller.
		/// </summary>
		public override void Load(Stream Stream, int Count = 0)
		{
			TElPublicKeyMaterial self = this;
			int pos = (int)Stream.Position;
			bool loaded = true;
			try
			{
				self.LoadSecret(Stream, Count);
			}
			catch
			{
				loaded = false;
			}
			if (!loaded)
			{
				Stream.Position = pos;
				self.LoadPublic(Stream, Count);
			}
		}
		
		public virtual void LoadFromXML(string Str)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual string SaveToXML(bool IncludePrivateKey = false)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public override SBCustomCrypto.TElKeyMaterial Clone()
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public override bool Equals(SBCustomCrypto.TElKeyMaterial Source, bool PublicOnly)
		{
			throw new EElPublicKeyCryptoError("Unsupported operation");
		}
		
		public virtual void ClearSecret()
		{
		}
		
		public virtual void ClearPublic()
		{
		}
		
		/// <summary>
		/// Both clear methods are empty here, so Clear only has effect in types that override them.
		/// </summary>
		public void Clear()
		{
			ClearPublic();
			ClearSecret();
		}
		
		/// <summary>
		/// Throws rather than queuing a second request. Both result flags are reset before the
		/// worker starts so that waiters do not see a previous outcome. The thread frees itself
		/// when done and reports through OnThreadTerminate.
		/// </summary>
		public void BeginGenerate(int Bits)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FAsyncOperationFinished = false;
			FAsyncOperationSucceeded = false;
			FBusy = true;
			FWorkingThread = new TElPublicKeyMaterialWorkingThread(this);
			((TElPublicKeyMaterialWorkingThread)FWorkingThread).Bits = Bits;
			FWorkingThread.FreeOnTerminate = true;
			FWorkingThread.Resume();
		}
		
		/// <summary>
		/// Blocks by polling every 50 ms until OnThreadTerminate sets the finished flag. FBusy is
		/// cleared before the failure check, so the object is usable again even when this throws.
		/// </summary>
		public void EndGenerate()
		{
			if (!FBusy)
				throw new EElPublicKeyCryptoError("No async operation pending");
			while (!FAsyncOperationFinished)
				Thread.Sleep(50);
			FBusy = false;
			if (!FAsyncOperationSucceeded)
				throw new EElPublicKeyCryptoError("Async operation failed");
		}
		
		/// <summary>
		/// With a running worker, it asks the thread to stop and waits for OnThreadTerminate.
		/// Otherwise it cancels any preparation pending on FKey, which then must exist. FBusy is
		/// cleared in both cases.
		/// </summary>
		public void CancelAsyncOperation()
		{
			if (FBusy && FWorkingThread != null)
			{
				FWorkingThread.Terminate();
				while (!FAsyncOperationFinished)
					Thread.Sleep(50);
			}
			else
				FKey.CancelPreparation();
			FBusy = false;
		}
		
		/// <summary>
		/// Refused during async generation; otherwise FKey does the work, with MultiUse passed
		/// through unchanged.
		/// </summary>
		public virtual void PrepareForEncryption(bool MultiUse = false)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForEncryption(MultiUse);
		}
		
		public virtual void PrepareForSigning(bool MultiUse = false)
		{
			if (FBusy)
				throw new EElPublicKeyCryptoError("Async operation pending");
			FKey.PrepareForSigning(MultiUse);
		}

		public virtual TElPublicKeyMaterial.MetaClass GetMetaClass()
		{
			return TElPublicKeyMaterial.MetaClass.instance;
		}

		/// <summary>
		/// Static shortcut to the singleton's method, with the same null-provider fallback.
		/// </summary>
		public static int GetMaxPublicKeySize(SBCryptoProv.TElCustomCryptoProvider Prov)
		{
			return TElPublicKeyMaterial.MetaClass.instance.GetMaxPublicKeySize(Prov);
		}

		public event TSBAsyncOperationFinishedEvent OnAsyncOperationFinished
		{
			// Combine and Remove keep multiple subscribers in the single delegate that
			// OnThreadTerminate invokes.
			add { FOnAsyncOperationFinished = Delegate.Combine(FOnAsyncOperationFinished, value) as TSBAsyncOperationFinishedEvent; }
			remove { FOnAsyncOperationFinished = Delegate.Remove(FOnAsyncOperationFinished, value) as TSBAsyncOperationFinishedEvent; }
		}

		public bool PublicKey
		{
			get { TElPublicKeyMaterial self = this; return self.GetIsPublicKey(); }
		}

		public bool SecretKey
		{
			get { TElPublicKeyMaterial self = this; return self.GetIsSecretKey(); }
		}

		public uint KeyHandle
		{
			get { TElPublicKeyMaterial self = this; return self.GetKeyHandle(); }
			set { TElPublicKeyMaterial self = this; self.SetKeyHandle(value); }
		}

		public uint SessionHandle
		{
			get { TElPublicKeyMaterial self = this; return self.GetSessionHandle(); }
			set { TElPublicKeyMaterial self = this; self.SetSessionHandle(value); }
		}

		public bool Busy
		{
			get { return FBusy; }
		}

		public TSBKeyStoreFormat StoreFormat
		{
			get { return FStoreFormat; }
			set { FStoreFormat = value; }
		}

		/// <summary>
		/// Reads the worker flag first and falls back to the key, as described in
		/// GetAsyncOperationFinished.
		/// </summary>
		public bool AsyncOperationFinished
		{
			get { return GetAsyncOperationFinished(); }
		}
	}
}
