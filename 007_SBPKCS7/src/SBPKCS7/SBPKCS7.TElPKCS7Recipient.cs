/*
 * Holds one recipient entry: a version number, an issuer identifier, the key encryption algorithm
 * with its parameters, and the encrypted key, all stored as given with no checks. The
 * TElPKCS7Issuer is created in the constructor and owned here, reachable only through the
 * read-only Issuer property. Dispose drops the byte fields and frees the issuer, doing nothing on
 * a repeated call.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS7
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7Recipient : System.IDisposable
	{
		#region Internal
		/// <summary>
		/// Stays 0 until set, since the constructor leaves it untouched.
		/// </summary>
		internal int FVersion;
		internal SBPKCS7.TElPKCS7Issuer FIssuer;
		internal byte[] FKeyEncryptionAlgorithm;
		internal byte[] FKeyEncryptionAlgorithmParams;
		internal byte[] FEncryptedKey;
		internal bool FDisposed;
		#endregion
		
		public TElPKCS7Recipient() : base()
		{
			FIssuer = new SBPKCS7.TElPKCS7Issuer();
			FDisposed = false;
		}
		
		public virtual void Dispose()
		{
			if (!FDisposed)
			{
				FKeyEncryptionAlgorithm = null;
				FKeyEncryptionAlgorithmParams = null;
				FEncryptedKey = null;
				{
					object IssuerObject = FIssuer;
					SBUtils.__Global.FreeAndNil(ref IssuerObject);
					FIssuer = IssuerObject as SBPKCS7.TElPKCS7Issuer;
				}
				
				FDisposed = true;
			}
		}
		
		
		#region Properties
		public int Version
		{
			get { return FVersion; }
			set { FVersion = value; }
		}
		
		public SBPKCS7.TElPKCS7Issuer Issuer
		{
			get { return FIssuer; }
		}
		
		public byte[] KeyEncryptionAlgorithm
		{
			get { return FKeyEncryptionAlgorithm; }
			set { FKeyEncryptionAlgorithm = value; }
		}
		
		public byte[] KeyEncryptionAlgorithmParams
		{
			get { return FKeyEncryptionAlgorithmParams; }
			set { FKeyEncryptionAlgorithmParams = value; }
		}
		
		public byte[] EncryptedKey
		{
			get { return FEncryptedKey; }
			set { FEncryptedKey = value; }
		}
		#endregion

	}
}
