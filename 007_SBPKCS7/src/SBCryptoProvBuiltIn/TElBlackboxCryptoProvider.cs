using System;
using SBCryptoProv;

namespace SBCryptoProvBuiltIn
{
	/// <summary>
	/// The provider kind whose keys and algorithms stay inside the library; the built-in provider derives from it.
	/// </summary>
	public abstract class TElBlackboxCryptoProvider : TElCustomCryptoProvider
	{
		public new class MetaClass : TElCustomCryptoProvider.MetaClass
		{
			public override Type ActualType
			{
				get { return typeof(TElBlackboxCryptoProvider); }
			}

			protected internal MetaClass()
			{
			}
		}
	}
}
