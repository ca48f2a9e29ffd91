/*
 * Supplies the built-in crypto provider as one lazily created object, plus helpers and the
 * abstract base for its keys. The provider accessor builds the object on first use and registers
 * it through SBUtils. Two pairs of converters translate the built-in symmetric mode and padding
 * enums to and from integer codes. The key base class stores a mode, an IV and a key value, drops
 * the arrays on explicit disposal and refuses operations it does not support.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBSymmetricCrypto;
using SBASN1;
using SBASN1Tree;
using SBX509;
using SBRandom;
using SBBlowfish;
using SBCustomCrypto;
using SBCryptoProvBuiltInSym;
using SBCryptoProv;
using SBTwofish;

namespace SBCryptoProvBuiltIn
{
	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public class __Global
	{
		/// <summary>
		/// Holds the shared provider; it stays null until BuiltInCryptoProvider first runs.
		/// </summary>
		internal static TElCustomCryptoProvider BuiltInCryptoProv = null;
		public static TElCustomCryptoProvider BuiltInCryptoProvider()
		{
			// The first call creates the provider and registers it with SBUtils; later calls
			// return that same object while the field is non-null.
			if (BuiltInCryptoProv == null)
			{
				BuiltInCryptoProv = new TElBuiltInCryptoProvider();
				SBUtils.__Global.RegisterGlobalObject(BuiltInCryptoProv);
			}
			return BuiltInCryptoProv;
		}
	

        #region Utility functions
        /// <summary>
        /// Codes do not follow enum order: CTR maps to 4 and CFB8 to 3. Any mode not listed, such
        /// as cmDefault, becomes 0.
        /// </summary>
        internal static  int ConvertSymmetricCipherMode(TSBBuiltInSymmetricCryptoMode Mode)
        {
            switch (Mode)
            {
                case TSBBuiltInSymmetricCryptoMode.cmECB: return 1;
                case TSBBuiltInSymmetricCryptoMode.cmCBC: return 2;
                case TSBBuiltInSymmetricCryptoMode.cmCTR: return 4;
                case TSBBuiltInSymmetricCryptoMode.cmCFB8: return 3;
                case TSBBuiltInSymmetricCryptoMode.cmCCM: return 6;
                case TSBBuiltInSymmetricCryptoMode.cmGCM: return 7;
                default: return 0;
            }
        }

        /// <summary>
        /// Reverse of the overload above: 1 becomes cmECB and 7 becomes cmGCM. Codes 0, 5 and any
        /// other unknown value fall back to cmDefault, so cmDefault survives a round trip as 0.
        /// </summary>
        internal static TSBBuiltInSymmetricCryptoMode ConvertSymmetricCipherMode(int Mode)
        {
			switch (Mode)
			{
				case 1: return TSBBuiltInSymmetricCryptoMode.cmECB;
				case 2: return TSBBuiltInSymmetricCryptoMode.cmCBC;
				case 4: return TSBBuiltInSymmetricCryptoMode.cmCTR;
				case 3: return TSBBuiltInSymmetricCryptoMode.cmCFB8;
				case 6: return TSBBuiltInSymmetricCryptoMode.cmCCM;
				case 7: return TSBBuiltInSymmetricCryptoMode.cmGCM;
				default: return TSBBuiltInSymmetricCryptoMode.cmDefault;
			}

        }

        /// <summary>
        /// Only PKCS5 padding has a code (1); every other padding becomes 0, and the reverse
        /// overload turns anything but 1 into cpNone.
        /// </summary>
        internal static int ConvertSymmetricCipherPadding(TSBBuiltInSymmetricCipherPadding Padding)
		{
            switch (Padding)
            {
                case TSBBuiltInSymmetricCipherPadding.cpPKCS5: return 1;
                default: return 0;
            }
		}

        internal static TSBBuiltInSymmetricCipherPadding ConvertSymmetricCipherPadding(int Padding)
		{
			switch (Padding)
			{
				case 1: return TSBBuiltInSymmetricCipherPadding.cpPKCS5;
				default: return TSBBuiltInSymmetricCipherPadding.cpNone;
			}
		}
        #endregion

        #region Algorithm and key scheme constants
		/// <summary>
		/// Scheme identifiers for PKCS#1, OAEP and PSS, kept as TBufferTypeConst strings.
		/// </summary>
		internal static readonly TBufferTypeConst SB_ALGSCHEME_PKCS1 = (TBufferTypeConst)"pkcs#1";
		internal static readonly TBufferTypeConst SB_ALGSCHEME_OAEP = (TBufferTypeConst)"oaep";
		internal static readonly TBufferTypeConst SB_ALGSCHEME_PSS = (TBufferTypeConst)"pss";
        #endregion
    }

	/*
	* Custom key class implementation.
	*/

	[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
	public abstract class TElBuiltInCryptoKey : TElCustomCryptoKey
	{
		protected int FMode;
		protected byte[] FIV;
		protected byte[] FValue;

		#region Property access methods

		protected override int GetMode() { return FMode; }

		protected override void SetMode(int Value) { FMode = Value; }


		protected override byte[] GetIV() { return FIV; }

		/// <summary>
		/// The setters store the result of CloneArray rather than the caller's array, while the
		/// getters return the stored field itself.
		/// </summary>
		protected override void SetIV(byte[] Value) { FIV = SBUtils.__Global.CloneArray(Value); }


		protected override byte[] GetValue() { return FValue; }

		protected override void SetValue(byte[] Value) { FValue = SBUtils.__Global.CloneArray(Value); }

		#endregion

		#region Internal methods

		protected override void Dispose(bool Disposing)
		{
			// Does nothing once Destroying is set. Otherwise it clears the IV and value only on
			// explicit disposal. The finally block makes sure base disposal still runs if clearing
			// throws.
			if (!Destroying)
			{
				try
				{
					if (Disposing)
					{
						FIV = null;
						FValue = null;
					}
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Reset, CancelPreparation and Persistentiate are deliberate no-ops, and
		/// AsyncOperationFinished reports false.
		/// </summary>
		public override void Reset()
		{
		}

		public override void ChangeAlgorithm(int Algorithm)
		{
			// Changing the algorithm is rejected with the generic provider error, while the
			// preparation calls and Equals throw EElBuiltInCryptoProviderError.
			throw new EElCryptoProviderError("The algorithm cannot be changed");
		}

		public override void PrepareForEncryption([global::System.Runtime.InteropServices.DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public override void PrepareForSigning([global::System.Runtime.InteropServices.DefaultParameterValue(false)] bool MultiUse)
		{
			throw new EElBuiltInCryptoProviderError("Unsupported operation");
		}

		public override void CancelPreparation()
		{
		}

		public override bool AsyncOperationFinished()
		{
			return false;
		}

		public override bool Equals(TElCustomCryptoKey Source, bool PublicOnly, [global::System.Runtime.InteropServices.DefaultParameterValue(null)] TElCPParameters Params)
		{
			throw new EElBuiltInCryptoProviderError("Method not implemented");
		}

		public override void Persistentiate()
		{
		}
		#endregion

		protected TElBuiltInCryptoKey(TElCustomCryptoProvider CryptoProvider) : base(CryptoProvider)
		{
		}

		#region MetaClass
		[global::System.Runtime.InteropServices.StructLayout(LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)] 
		public new class MetaClass : TElCustomCryptoKey.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static MetaClass Instance { get { return instance; } }
			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType { get { return typeof(TElBuiltInCryptoKey); } }

			public override object @new(TElCustomCryptoProvider CryptoProvider) { throw new Exception("Abstract Class"); }
		}

		public override TElCustomCryptoKey.MetaClass GetMetaClass()
		{
			return TElBuiltInCryptoKey.MetaClass.instance;
		}

		#endregion
	}

}
