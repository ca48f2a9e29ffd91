using System;
using System.Collections.Generic;

namespace SBCryptoProvBuiltInSym
{
	/// <summary>
	/// Creates the built-in symmetric cipher objects from the classes registered with it, looked up by algorithm ID or OID.
	/// </summary>
	public class TElBuiltInSymmetricCryptoFactory
	{
		protected List<TElBuiltInSymmetricCrypto.MetaClass> FRegisteredClasses = new List<TElBuiltInSymmetricCrypto.MetaClass>();

		public TElBuiltInSymmetricCryptoFactory()
		{
			RegisterDefaultClasses();
		}

		protected internal virtual void RegisterDefaultClasses()
		{
			RegisterClass(TElBuiltInAESSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInBlowfishSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInTwofishSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInCAST128SymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInRC2SymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInRC4SymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInDESSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltIn3DESSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInCamelliaSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInSerpentSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInSEEDSymmetricCrypto.MetaClass.Instance);
			RegisterClass(TElBuiltInRabbitSymmetricCrypto.MetaClass.Instance);
		}

		public void RegisterClass(TElBuiltInSymmetricCrypto.MetaClass Cls)
		{
			FRegisteredClasses.Add(Cls);
		}

		public TElBuiltInSymmetricCrypto CreateInstance(int AlgID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			foreach (TElBuiltInSymmetricCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(AlgID))
					return (TElBuiltInSymmetricCrypto)c.@new(AlgID, Mode);
			return null;
		}

		public TElBuiltInSymmetricCrypto CreateInstance(byte[] OID, TSBBuiltInSymmetricCryptoMode Mode = TSBBuiltInSymmetricCryptoMode.cmDefault)
		{
			foreach (TElBuiltInSymmetricCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(OID))
					return (TElBuiltInSymmetricCrypto)c.@new(OID, Mode);
			return null;
		}

		public bool IsAlgorithmSupported(int AlgID)
		{
			return FRegisteredClasses.Exists(c => c.IsAlgorithmSupported(AlgID));
		}

		public bool IsAlgorithmSupported(byte[] OID)
		{
			return FRegisteredClasses.Exists(c => c.IsAlgorithmSupported(OID));
		}

		public bool GetDefaultKeyAndBlockLengths(int AlgID, ref int KeyLen, ref int BlockLen)
		{
			foreach (TElBuiltInSymmetricCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(AlgID))
				{
					c.GetDefaultKeyAndBlockLengths(AlgID, ref KeyLen, ref BlockLen);
					return true;
				}
			return false;
		}

		public bool GetDefaultKeyAndBlockLengths(byte[] OID, ref int KeyLen, ref int BlockLen)
		{
			foreach (TElBuiltInSymmetricCrypto.MetaClass c in FRegisteredClasses)
				if (c.IsAlgorithmSupported(OID))
				{
					c.GetDefaultKeyAndBlockLengths(OID, ref KeyLen, ref BlockLen);
					return true;
				}
			return false;
		}
	}
}
