/*
 * Defines a provider registry and the abstract base types for pluggable cryptography.
 * TElCustomCryptoProviderManager keeps an ordered list of providers plus a default one, and
 * answers lookups by scanning that list. The key, key-storage and context classes are abstract
 * shells whose public properties forward to protected abstract getters and setters. Manager
 * methods that read or change the provider list take FLock as reader or writer and release it with
 * Done in a finally block. GetSuitableProvider asks the default provider first and then walks the
 * list in registration order, while the other lookups only walk the list. TElCustomCryptoKey also
 * carries a hash-checked byte format for a key value with its IV.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using SBSharedResource;
using SBUtils;


namespace SBCryptoProv
{
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCryptoProviderManager : TSBComponentBase
	{
        /// <summary>
        /// Registered providers in registration order. The index RegisterCryptoProvider returns is
        /// the position here, and every lookup loop scans from index 0, so earlier registrations
        /// win ties. The same provider can appear twice, since ArrayList.Add does not check for
        /// duplicates.
        /// </summary>
        protected ArrayList FProviders;
		/// <summary>
		/// Reader-writer guard for FProviders and FDefaultProvider. Each WaitToRead or WaitToWrite
		/// in this class is paired with Done in a finally block, so an exception inside the guarded
		/// section still releases it.
		/// </summary>
		protected TElSharedResource FLock;
		/// <summary>
		/// Provider that GetSuitableProvider tries first. It is set to the first provider
		/// registered on an empty manager and replaced only through SetDefaultCryptoProvider or
		/// SetDefaultCryptoProviderType.
		/// </summary>
		protected TElCustomCryptoProvider FDefaultProvider = null;
		
		protected TElCustomCryptoProvider GetDefaultCryptoProvider()
		{
			FLock.WaitToRead();
			try
			{
				return FDefaultProvider;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// An out-of-range Index throws from ArrayList after the finally has released the lock. An
		/// element that is not a TElCustomCryptoProvider comes back as null because of the as cast.
		/// </summary>
		protected TElCustomCryptoProvider GetCryptoProvider(int Index)
		{
			FLock.WaitToRead();
			try
			{
				return ((FProviders[Index] as TElCustomCryptoProvider));
			}
			finally
			{
				FLock.Done();
			}
		}
		
		protected int GetCount()
		{
			FLock.WaitToRead();
			try
			{
				return FProviders.Count;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Deinit runs before the list and lock are freed, so an override can still use them.
		/// base.Dispose sits in finally, so it runs even if Deinit throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			try
			{
				if (Disposing)
				{
					Deinit();
					// FreeAndNil takes an object reference, so each field is passed through obj,
					// freed, and cast back, which leaves the field null.
					object obj = FProviders;
					SBUtils.__Global.FreeAndNil(ref obj);
					FProviders = obj as ArrayList;
					obj = FLock;
					SBUtils.__Global.FreeAndNil(ref obj);
					FLock = obj as TElSharedResource;
				}
			}
			finally
			{
				base.Dispose(Disposing);
			}

		}
		
		/// <summary>
		/// The list and lock are created before Init is called, so an Init override can already
		/// register providers. Because Init is virtual, a derived override runs before the derived
		/// class's own constructor body.
		/// </summary>
		public TElCustomCryptoProviderManager()
		{
			FProviders = new ArrayList();
			FLock = new TElSharedResource();
			FDefaultProvider = null;
			Init();
		}
		
		/// <summary>
		/// Hook with an empty base body, called once from the constructor; Deinit is its
		/// counterpart, called from Dispose.
		/// </summary>
		public virtual void Init()
		{
		}
		
		public virtual void Deinit()
		{
		}
		
		/// <summary>
		/// Attaches the provider to this manager, appends it, and returns its list index, for
		/// example 0 for the first registration and 1 for the second. The first provider registered
		/// on an empty manager becomes the default; later ones leave the default as it is.
		/// </summary>
		public int RegisterCryptoProvider(TElCustomCryptoProvider Prov)
		{
			int result;
			FLock.WaitToWrite();
			try
			{
				Prov.CryptoProviderManager = this;
				result = FProviders.Add(Prov);
				if (FDefaultProvider == null)
					FDefaultProvider = Prov;
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		public void UnregisterCryptoProvider(TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				// The default provider cannot be removed through this overload; change the default
				// first. A provider that is not in the list is ignored without error. If it was
				// added twice, only its first occurrence is removed.
				if (Prov == DefaultCryptoProvider)
					throw new EElCryptoProviderManagerError("Cannot unregister the default cryptographic provider");
				int i = FProviders.IndexOf(Prov);
				if (i >= 0)
				{
					// Clearing the back-reference before removal detaches the provider from this
					// manager.
					Prov.FCryptoProviderManager = null;
					FProviders.RemoveAt(i);
				}
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Removes by position. Unlike the object overload, it makes no comparison against the
		/// default provider, and an out-of-range Index throws from ArrayList.
		/// </summary>
		public void UnregisterCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				(FProviders[Index] as TElCustomCryptoProvider).FCryptoProviderManager = null;
				FProviders.RemoveAt(Index);
			}
			finally
			{
				FLock.Done();
			}
		}
		
		public void SetDefaultCryptoProvider(TElCustomCryptoProvider Prov)
		{
			FLock.WaitToWrite();
			try
			{
				// A provider not yet in the list is registered before becoming default, so through
				// this path the default is also part of the scanned list.
				int idx = FProviders.IndexOf(Prov);
				if (idx < 0)
					this.RegisterCryptoProvider(Prov);
				FDefaultProvider = Prov;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Picks the default by list position; an out-of-range Index throws and the default stays
		/// unchanged.
		/// </summary>
		public void SetDefaultCryptoProvider(int Index)
		{
			FLock.WaitToWrite();
			try
			{
				FDefaultProvider = FProviders[Index] as TElCustomCryptoProvider;
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Makes the default a provider whose metaclass is Value. If the current default already
		/// has that metaclass, nothing happens. Otherwise the first listed provider with that
		/// metaclass, compared by reference, is chosen; failing that, a new instance is obtained
		/// and registered.
		/// </summary>
		public void SetDefaultCryptoProviderType(TElCustomCryptoProvider.MetaClass Value)
		{
			if (FDefaultProvider != null && FDefaultProvider.GetMetaClass() == Value)
				return;
			FLock.WaitToWrite();
			try
			{
				int i;
				bool found = false;
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).GetMetaClass() == Value)
					{
						FDefaultProvider = FProviders[i] as TElCustomCryptoProvider;
						found = true;
						break;
					}
				}
				if (!found)
				{
					// When no registered provider matches, a temporary object of the requested
					// class is created only to ask it for GetDefaultInstance. The temporary is
					// freed in finally whether or not that call throws, and the returned instance
					// is what gets registered.
					TElCustomCryptoProvider referencePrv = (TElCustomCryptoProvider)Value.@new();
					TElCustomCryptoProvider prv;
					try
					{
						prv = referencePrv.GetDefaultInstance();
					}
					finally
					{
						object obj = referencePrv;
						SBUtils.__Global.FreeAndNil(ref obj);
						referencePrv = obj as TElCustomCryptoProvider;
					}
					// RegisterCryptoProvider returns the new index, which is read back to set the
					// default. If the list was empty, registration has already made it default.
					i = RegisterCryptoProvider(prv);
					FDefaultProvider = FProviders[i] as TElCustomCryptoProvider;
				}
			}
			finally
			{
				FLock.Done();
			}
		}
		
		/// <summary>
		/// Asks the default provider first. Only if it declines are the listed providers scanned in
		/// order, skipping any with Enabled false, and the first that accepts is returned. It never
		/// returns null: with no taker it throws EElCryptoProviderManagerError naming the
		/// operation, algorithm and mode.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			int i;
			
			TElCustomCryptoProvider result = null;
			FLock.WaitToRead();
			try
			{
				if (FDefaultProvider.IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
					result = FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
						{
							result = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError((string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Mode: {2}.", new object[]{Operation, Algorithm, Mode})));
			return result;
		}
		
		/// <summary>
		/// Same search as the integer overload, but the algorithm is given as an OID plus
		/// parameters, which the error message renders with OIDToStr and BinaryToString.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			int i;
			
			TElCustomCryptoProvider result = null;
			FLock.WaitToRead();
			try
			{
				if (FDefaultProvider.IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
					result = FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
						{
							result = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError((string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Params: {2}, Mode: {3}.", new object[]{Operation, SBUtils.__Global.OIDToStr(AlgOID), SBUtils.__Global.BinaryToString(AlgParams), Mode})));
			return result;
		}
		
		/// <summary>
		/// Checks algorithm and mode support only, with no operation, key or parameters. The error
		/// message therefore reports Operation as 0.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(int Algorithm, int Mode)
		{
			int i;
			
			TElCustomCryptoProvider result = null;
			FLock.WaitToRead();
			try
			{
				if (FDefaultProvider.IsAlgorithmSupported(Algorithm, Mode))
					result = FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
						{
							result = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError((string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Mode: {2}.", new object[]{0, Algorithm, Mode})));
			return result;
		}
		
		/// <summary>
		/// OID-based form of the algorithm-only lookup; its error message likewise reports
		/// Operation 0.
		/// </summary>
		public TElCustomCryptoProvider GetSuitableProvider(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			int i;
			
			TElCustomCryptoProvider result = null;
			FLock.WaitToRead();
			try
			{
				if (FDefaultProvider.IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					result = FDefaultProvider;
				else
				{
					for (i = 0; i <= FProviders.Count - 1; i++)
					{
						if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
						{
							result = FProviders[i] as TElCustomCryptoProvider;
							break;
						}
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			if (result == null)
				throw new EElCryptoProviderManagerError((string.Format("Unsupported cryptographic operation. Operation: {0}, Algorithm: {1}, Params: {2}, Mode: {3}.", new object[]{0, SBUtils.__Global.OIDToStr(AlgOID), SBUtils.__Global.BinaryToString(AlgParams), Mode})));
			return result;
		}
		
		/// <summary>
		/// True if any enabled provider in the list accepts the operation. Unlike
		/// GetSuitableProvider it gives the default no separate first turn, and on an empty list it
		/// returns false rather than throwing.
		/// </summary>
		public bool IsOperationSupported(int Operation, int Algorithm, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			int i;
			
			bool result = false;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, Algorithm, Mode, Key, Params))
					{
						result = true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		public bool IsOperationSupported(int Operation, byte[] AlgOID, byte[] AlgParams, int Mode, TElCustomCryptoKey Key, TElCPParameters Params)
		{
			int i;
			
			bool result = false;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsOperationSupported(Operation, AlgOID, AlgParams, Mode, Key, Params))
					{
						result = true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		/// <summary>
		/// Same any-enabled-provider test for algorithm and mode alone; returns false for an empty
		/// list.
		/// </summary>
		public bool IsAlgorithmSupported(int Algorithm, int Mode)
		{
			int i;
			
			bool result = false;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
					{
						result = true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		public bool IsAlgorithmSupported(byte[] AlgOID, byte[] AlgParams, int Mode)
		{
			int i;
			
			bool result = false;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					{
						result = true;
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		/// <summary>
		/// The base version accepts every provider; derived managers can override it to narrow the
		/// choice.
		/// </summary>
		public virtual bool IsProviderAllowed(TElCustomCryptoProvider Prov)
		{
		    return true;
		}
		
		/// <summary>
		/// Returns the property from the first enabled provider in list order that supports the
		/// algorithm and mode, without consulting the default first. The empty buffer comes back
		/// when none supports it. The first supporting provider ends the search even if its answer
		/// is empty.
		/// </summary>
		public byte[] GetAlgorithmProperty(int Algorithm, int Mode, byte[] PropID)
		{
			byte[] result;
			int i;
			
			result = SBUtils.__Global.EmptyBuffer;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, Mode))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmProperty(Algorithm, Mode, PropID);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		public byte[] GetAlgorithmProperty(byte[] AlgOID, byte[] AlgParams, int Mode, byte[] PropID)
		{
			byte[] result;
			int i;
			
			result = SBUtils.__Global.EmptyBuffer;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, Mode))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmProperty(AlgOID, AlgParams, Mode, PropID);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		/// <summary>
		/// Support is tested with Mode 0, and the class comes from the first enabled provider that
		/// passes. Returns 0 when none does.
		/// </summary>
		public int GetAlgorithmClass(int Algorithm)
		{
			int i;
			
			int result = 0;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(Algorithm, 0))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmClass(Algorithm);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		public int GetAlgorithmClass(byte[] AlgOID, byte[] AlgParams)
		{
			int i;
			
			int result = 0;
			FLock.WaitToRead();
			try
			{
				for (i = 0; i <= FProviders.Count - 1; i++)
				{
					if ((FProviders[i] as TElCustomCryptoProvider).Enabled && (FProviders[i] as TElCustomCryptoProvider).IsAlgorithmSupported(AlgOID, AlgParams, 0))
					{
						result = (FProviders[i] as TElCustomCryptoProvider).GetAlgorithmClass(AlgOID, AlgParams);
						break;
					}
				}
			}
			finally
			{
				FLock.Done();
			}
			return result;
		}
		
		/// <summary>
		/// IndexerName makes this indexer appear as CryptoProviders to .NET languages that use
		/// named indexed properties. Each read takes the read lock through GetCryptoProvider.
		/// </summary>
		[IndexerName("CryptoProviders")]
		public TElCustomCryptoProvider this[int Index]
		{
		    get
		    {
		        return GetCryptoProvider(Index);
		    }
		}

		public int Count
		{
		    get
		    {
		        return GetCount();
		    }
		}

		public TElCustomCryptoProvider DefaultCryptoProvider
		{
		    get
		    {
		        return GetDefaultCryptoProvider();
		    }
		}
	}

		/// <summary>
		/// Abstract container of keys. The Keys indexer, Count and IsPersistent forward to
		/// protected abstract getters that a concrete storage implements. FCryptoProvider is not
		/// assigned in this class.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKeyStorage : TSBDisposableBase
	{
        protected TElCustomCryptoProvider FCryptoProvider;
		
		protected abstract bool GetIsPersistent();
		
		protected abstract TElCustomCryptoKey GetKey(int Index);
		
		protected abstract int GetCount();
		
		public abstract int AddKey(TElCustomCryptoKey Key, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void RemoveKey(int Index, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void RemoveKey(TElCustomCryptoKey Key, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void Clear();
		
		public abstract TElCustomCryptoKeyStorage Clone([DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void Lock();
		
		public abstract void Unlock();
		
		public abstract byte[] GetStorageProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default);
		
		public abstract void SetStorageProp(byte[] PropID, byte[] Value);
        
        protected TElCustomCryptoKeyStorage() : base()
        {
        }
        
        [IndexerName("Keys")]
        public TElCustomCryptoKey this[int Index]
        {
            get
            {
                return GetKey(Index);
            }
        }

        public int Count
        {
            get
            {
                return GetCount();
            }
        }

        public bool IsPersistent
        {
            get
            {
                return GetIsPersistent();
            }
        }

        public TElCustomCryptoProvider CryptoProvider
        {
            get
            {
                return FCryptoProvider;
            }
        }
}

		/// <summary>
		/// Abstract key whose properties forward to protected abstract accessors, with generation,
		/// import, export and preparation left to concrete keys. The constructor stores the owning
		/// provider, readable through CryptoProvider.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoKey : TSBDisposableBase
	{
        protected TElCustomCryptoProvider FCryptoProvider;
		
		protected abstract bool GetIsPublic();
		
		protected abstract bool GetIsSecret();
		
		protected abstract bool GetIsExportable();
		
		protected abstract bool GetIsPersistent();
		
		protected abstract bool GetIsValid();
		
		protected abstract int GetBits();
		
		protected abstract int GetAlgorithm();
		
		protected abstract TElCustomCryptoKeyStorage GetKeyStorage();
		
		protected abstract int GetMode();
		
		protected abstract void SetMode(int Value);
		
		protected abstract byte[] GetIV();

		protected abstract void SetIV(byte[] Value);
		
		protected abstract byte[] GetValue();

		protected abstract void SetValue(byte[] Value);
		
		public abstract void Reset();
		
		public abstract void Generate(int Bits, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/, [DefaultParameterValue(null)] TSBProgressFunc ProgressFunc/* = null*/, [DefaultParameterValue(null)] object ProgressData/* = null*/);
		
		public abstract void ImportPublic(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void ImportSecret(byte[] Buffer, int StartIndex, int Size, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void ExportPublic(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void ExportSecret(ref byte[] Buffer, int StartIndex, ref int Size, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract TElCustomCryptoKey Clone([DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract TElCustomCryptoKey ClonePublic([DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract void ClearPublic();
		
		public abstract void ClearSecret();
		
		public abstract byte[] GetKeyProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default);
		
		public abstract void SetKeyProp(byte[] PropID, byte[] Value);
		
		public abstract void ChangeAlgorithm(int Algorithm);
		
		public abstract void PrepareForEncryption([DefaultParameterValue(false)] bool MultiUse/* = false*/);
		
		public abstract void PrepareForSigning([DefaultParameterValue(false)] bool MultiUse/* = false*/);
		
		public abstract void CancelPreparation();
		
		public abstract bool AsyncOperationFinished();
		
		public abstract void Persistentiate();

		/// <summary>
		/// The base implementation always throws EElCryptoProviderError, so comparison works only
		/// on key classes that override it.
		/// </summary>
		public virtual bool Equals(TElCustomCryptoKey Key, bool PublicOnly, [DefaultParameterValue(null)] TElCPParameters Params/* = null*/)
		{
			throw new EElCryptoProviderError("Unsupported operation");
		}

		/// <summary>
		/// Parses the layout written by InternalExportPublic: 2-byte big-endian algorithm, 2-byte
		/// key length, key bytes, 2-byte IV length, IV bytes, then a 32-byte SHA-256 of everything
		/// before it. The fixed overhead is 6 + 32 = 38 bytes, so a 16-byte key with a 16-byte IV
		/// needs a Size of at least 70. Any size, range or hash mismatch throws
		/// EElCryptoProviderError and leaves the ref outputs unchanged.
		/// </summary>
		protected void InternalImportPublic(byte[] Buffer, int StartIndex, int Size, ref int Algorithm, ref byte[] Key, ref byte[] IV)
		{
			// 38 bytes is the smallest possible record, one with empty key and IV, so the four
			// header bytes read next lie within Size.
			if (Size < 38)
				throw new EElCryptoProviderError("Invalid key material");
			int keyLen = (Buffer[StartIndex + 2] << 8) + Buffer[StartIndex + 3];
			// Checking Size against 38 + keyLen before reading ivLen keeps the two IV-length bytes
			// after the key within the declared Size.
			if (Size < 38 + keyLen)
				throw new EElCryptoProviderError("Invalid key material");
			ushort algValue = (ushort) ((Buffer[StartIndex + 0] << 8) + Buffer[StartIndex + 1]);
			int minKeyLen;
			int maxKeyLen;
			int blockLen;
			// Each known algorithm value fixes the allowed key length range and the IV length it
			// accepts. For example, 28674 allows only an 8-byte key with an 8-byte or empty IV,
			// while 28673 allows keys of 1 to 32 bytes and, with blockLen 0, only an empty IV.
			// Unknown values fall back to keys of 1 to 56 bytes and no IV.
			switch (algValue)
			{
				case 28673:
					minKeyLen = 1;
					maxKeyLen = 32;
					blockLen = 0;
					break;
				case 28674:
					minKeyLen = 8;
					maxKeyLen = 8;
					blockLen = 8;
					break;
				case 28675:
					minKeyLen = 24;
					maxKeyLen = 24;
					blockLen = 8;
					break;
				case 28676:
					minKeyLen = 1;
					maxKeyLen = 16;
					blockLen = 8;
					break;
				case 28677:
					minKeyLen = 16;
					maxKeyLen = 16;
					blockLen = 16;
					break;
				case 28678:
					minKeyLen = 24;
					maxKeyLen = 24;
					blockLen = 16;
					break;
				case 28679:
					minKeyLen = 32;
					maxKeyLen = 32;
					blockLen = 16;
					break;
				case 28688:
					minKeyLen = 4;
					maxKeyLen = 56;
					blockLen = 8;
					break;
				case 28689:
					minKeyLen = 16;
					maxKeyLen = 32;
					blockLen = 16;
					break;
				case 28690:
					minKeyLen = 16;
					maxKeyLen = 32;
					blockLen = 16;
					break;
				case 28691:
					minKeyLen = 16;
					maxKeyLen = 16;
					blockLen = 8;
					break;
				case 28692:
					minKeyLen = 16;
					maxKeyLen = 16;
					blockLen = 8;
					break;
				case 28693:
					minKeyLen = 16;
					maxKeyLen = 32;
					blockLen = 16;
					break;
				default:
					minKeyLen = 1;
					maxKeyLen = 56;
					blockLen = 0;
					break;
			}
			if (keyLen < minKeyLen || keyLen > maxKeyLen)
				throw new EElCryptoProviderError("Invalid key material");
			
			int ivLen = (Buffer[StartIndex + 4 + keyLen] << 8) + Buffer[StartIndex + 5 + keyLen];
			// The IV must be either absent or exactly one block. With keyLen 16 and ivLen 16, the
			// Size check requires at least 38 + 16 + 16 = 70 bytes.
			if ((ivLen != blockLen && ivLen != 0) || Size < (38 + keyLen + ivLen))
				throw new EElCryptoProviderError("Invalid key material");

			byte[] storedHash = SBUtils.__Global.EmptyBuffer;
			SBUtils.__Global.SetLength(ref storedHash, 32);
			SBUtils.__Global.Move(Buffer, StartIndex + 6 + keyLen + ivLen, storedHash, 0, 32);
			// The hash covers the 6 length and algorithm bytes plus key and IV, that is,
			// everything before the stored hash, so a change to any of them makes the comparison
			// fail.
			byte[] hash = SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(Buffer, StartIndex, (uint) (6 + keyLen + ivLen)));
			if (!SBUtils.__Global.CompareMem(storedHash, 0, hash, 0, 32))
				throw new EElCryptoProviderError("Invalid key material");
			// Outputs are assigned only after every check has passed, from freshly allocated
			// arrays copied out of Buffer.
			Algorithm = (int) algValue;
			byte[] k = SBUtils.__Global.EmptyBuffer;
			byte[] v = SBUtils.__Global.EmptyBuffer;
			SBUtils.__Global.SetLength(ref k, keyLen);
			SBUtils.__Global.SetLength(ref v, ivLen);
			SBUtils.__Global.Move(Buffer, StartIndex + 4, k, 0, keyLen);
			SBUtils.__Global.Move(Buffer, StartIndex + 6 + keyLen, v, 0, ivLen);
			Key = k;
			IV = v;
		}

		/// <summary>
		/// Writes the record that InternalImportPublic reads. Size is in-out: passing 0 only
		/// reports the needed length and writes nothing, for example 38 + 24 + 8 = 70 for a 24-byte
		/// key and 8-byte IV. A nonzero Size smaller than needed throws, and a larger Size is
		/// trimmed to the exact length written. A null Key or IV counts as length 0.
		/// </summary>
		protected void InternalExportPublic(int Algorithm, byte[] Key, byte[] IV, ref byte[] Buffer, int StartIndex, ref int Size)
		{
			if (Size < 38 + ((Key != null) ? ((Array)Key).Length : 0) + ((IV != null) ? ((Array)IV).Length : 0))
			{
				if (Size == 0)
				{
					Size = 38 + ((Key != null) ? ((Array)Key).Length : 0) + ((IV != null) ? ((Array)IV).Length : 0);
					return;
				}
				throw new EElCryptoProviderError("Buffer too small");
			}
			else
				Size = 38 + ((Key != null) ? ((Array)Key).Length : 0) + ((IV != null) ? ((Array)IV).Length : 0);
			int keyLen = ((Key != null) ? ((Array)Key).Length : 0);
			int ivLen = ((IV != null) ? ((Array)IV).Length : 0);
			// Only the low 16 bits of Algorithm and of each length are stored, big-endian,
			// matching the two-byte fields the importer reads.
			Buffer[StartIndex + 0] = (byte)((Algorithm >> 8) & 255);
			Buffer[StartIndex + 1] = (byte)(Algorithm & 255);
			Buffer[StartIndex + 2] = (byte)((keyLen >> 8) & 255);
			Buffer[StartIndex + 3] = (byte)(keyLen & 255);
			SBUtils.__Global.Move(Key, 0, Buffer, StartIndex + 4, keyLen);
			Buffer[StartIndex + 4 + keyLen] = (byte)((ivLen >> 8) & 255);
			Buffer[StartIndex + 5 + keyLen] = (byte)(ivLen & 255);
			SBUtils.__Global.Move(IV, 0, Buffer, StartIndex + 6 + keyLen, ivLen);
			// Size - 32 here equals 6 + keyLen + ivLen, the same span the importer hashes, and the
			// digest is placed right after the IV.
			byte[] hash = SBUtils.__Global.DigestToByteArray256(SBSHA2.__Global.HashSHA256(Buffer, StartIndex, (uint) (Size - 32)));
			SBUtils.__Global.Move(hash, 0, Buffer, StartIndex + 6 + keyLen + ivLen, 32);
			hash = null;
		}

        /// <summary>
        /// Returns the shared metaclass singleton for this type; derived key classes can override
        /// it to return their own.
        /// </summary>
        public virtual TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElCustomCryptoKey.MetaClass.instance;
		}
		
        public TElCustomCryptoKey(TElCustomCryptoProvider CryptoProvider)
        {
		    FCryptoProvider = CryptoProvider;
		}
		
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public class MetaClass
        {
			protected internal MetaClass() {}
			
			public static TElCustomCryptoKey.MetaClass Instance
			{
			    get
			    {
			        return TElCustomCryptoKey.MetaClass.instance;
			    }
			}
			
			internal static readonly TElCustomCryptoKey.MetaClass instance = new TElCustomCryptoKey.MetaClass();
			
			public virtual object @new(TElCustomCryptoProvider CryptoProvider)
			{
				throw new System.Exception("Abstract Class");
			}
			

			public virtual Type ActualType
			{
				get { return typeof(TElCustomCryptoKey); }
			}
        }

        public bool IsPublic
        {
            get
            {
                return GetIsPublic();
            }
        }

        public bool IsSecret
        {
            get
            {
                return GetIsSecret();
            }
        }

        public bool IsExportable
        {
            get
            {
                return GetIsExportable();
            }
        }

        public bool IsPersistent
        {
            get
            {
                return GetIsPersistent();
            }
        }

        public bool IsValid
        {
            get
            {
                return GetIsValid();
            }
        }

        public int Bits
        {
            get
            {
                return GetBits();
            }
        }

        public int Algorithm
        {
            get
            {
                return GetAlgorithm();
            }
        }

        public byte[] Value
        {
            get
            {
                return GetValue();
            }
            set
            {
                SetValue(value);
            }
        }

        public byte[] IV
        {
            get
            {
                return GetIV();
            }
            set
            {
                SetIV(value);
            }
        }

        public int Mode
        {
            get
            {
                return GetMode();
            }
            set
            {
                SetMode(value);
            }
        }

        public TElCustomCryptoProvider CryptoProvider
        {
            get
            {
                return FCryptoProvider;
            }
        }

        public TElCustomCryptoKeyStorage KeyStorage
        {
            get
            {
                return GetKeyStorage();
            }
        }
}

		/// <summary>
		/// Abstract state for one cryptographic operation. Each public property forwards to a
		/// protected internal abstract getter or setter, so any checking of sizes, mode and padding
		/// lives in the derived context. FProvider is protected internal, so code in the same
		/// assembly can set the owning provider.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public abstract class TElCustomCryptoContext : TSBDisposableBase
	{
		protected internal TElCustomCryptoProvider FProvider;
		
		protected internal abstract int GetAlgorithm();

		protected internal abstract int GetAlgorithmClass();

		protected internal abstract int GetKeySize();

		protected internal abstract void SetKeySize(int Value);
		
		protected internal abstract int GetBlockSize();

		protected internal abstract void SetBlockSize(int Value);
		
		protected internal abstract int GetDigestSize();

		protected internal abstract void SetDigestSize(int Value);
		
		protected internal abstract int GetMode();

		protected internal abstract void SetMode(int Value);
		
		protected internal abstract int GetPadding();

		protected internal abstract void SetPadding(int Value);

		public abstract byte[] GetContextProp(byte[] PropID, [DefaultParameterValue(null)] byte[] Default);
		
		public abstract void SetContextProp(byte[] PropID, byte[] Value);
		
		public abstract TElCustomCryptoContext Clone([DefaultParameterValue(null)] TElCPParameters Params/* = null*/);
		
		public abstract long EstimateOutputSize(long InSize);
		
        protected TElCustomCryptoContext() : base()
        {
        }
		
        public int Algorithm
        {
            get
            {
                return GetAlgorithm();
            }
        }

        public TElCustomCryptoProvider CryptoProvider
        {
            get
            {
                return FProvider;
            }
        }

        public int KeySize
        {
            get
            {
                return GetKeySize();
            }
            set
            {
                SetKeySize(value);
            }
        }

        public int BlockSize
        {
            get
            {
                return GetBlockSize();
            }
            set
            {
                SetBlockSize(value);
            }
        }

        public int DigestSize
        {
            get
            {
                return GetDigestSize();
            }
            set
            {
                SetDigestSize(value);
            }
        }

        public int Mode
        {
            get
            {
                return GetMode();
            }
            set
            {
                SetMode(value);
            }
        }

        public int Padding
        {
            get
            {
                return GetPadding();
            }
            set
            {
                SetPadding(value);
            }
        }

        public int AlgorithmClass
        {
            get
            {
                return GetAlgorithmClass();
            }
        }
	}
	
	/// <summary>
	/// Settings holder. The constructor calls the virtual Init, which sets MaxPublicKeySize to
	/// 8192, and a subclass can override Init to set other defaults.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElCustomCryptoProviderOptions
	{
		protected int FMaxPublicKeySize;
		
		protected virtual void Init()
		{
		    FMaxPublicKeySize = 8192;
		}
		
		public TElCustomCryptoProviderOptions()
		{
			Init();
		}
		
		/// <summary>
		/// Copies field by field from another options object; a null Options throws
		/// NullReferenceException. Derived options that add fields override this to copy them too.
		/// </summary>
		public virtual void Assign(TElCustomCryptoProviderOptions Options)
		{
			FMaxPublicKeySize = Options.FMaxPublicKeySize;
		}
		
        /// <summary>
        /// The setter stores the value as given, with no range check in this class.
        /// </summary>
        public int MaxPublicKeySize
        {
            get
            {
                return FMaxPublicKeySize;
            }
            set
            {
                FMaxPublicKeySize = value;
            }
        }
	}
}
