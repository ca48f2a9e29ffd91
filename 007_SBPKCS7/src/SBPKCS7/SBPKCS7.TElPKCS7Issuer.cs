/*
 * Holds an issuer identifier, either an issuer name with a serial number or a subject key
 * identifier, with IssuerType telling which one applies; it starts out as issuer and serial
 * number. The name object is created in the constructor and owned by this instance, so Issuer has
 * no setter and Dispose frees it just once.
 */
using System;
using System.Runtime.InteropServices;

namespace SBPKCS7
{
	/* TElPKCS7Issuer */
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElPKCS7Issuer : System.IDisposable
	{
		#region Internal
		protected internal SBRDN.TElRelativeDistinguishedName FIssuer;
		protected internal byte[] FSerialNumber;
		protected internal byte[] FSubjectKeyIdentifier;
		protected internal SBPKCS7.TSBPKCS7IssuerType FIssuerType;
		protected internal bool FDisposed;

		
		#endregion
		
		public TElPKCS7Issuer() : base()
		{
			FIssuer = new SBRDN.TElRelativeDistinguishedName();
			
			FDisposed = false;
			
			FIssuerType = SBPKCS7.TSBPKCS7IssuerType.itIssuerAndSerialNumber;
		}
		
		public virtual void Dispose()
		{
			if (!FDisposed)
			{
				FSerialNumber = null;
				FSubjectKeyIdentifier = null;
				{
					object IssuerObject = FIssuer;
					SBUtils.__Global.FreeAndNil(ref IssuerObject);
					FIssuer = IssuerObject as SBRDN.TElRelativeDistinguishedName;
				}
				
				FDisposed = true;
			}
		}
		
		
		/// <summary>
		/// The name is copied into the existing FIssuer through its own Assign, while the byte
		/// arrays are taken by reference, so Source and this instance share those arrays.
		/// </summary>
		public void Assign(TElPKCS7Issuer Source)
		{
			FSerialNumber = Source.FSerialNumber;
			FIssuer.Assign(Source.FIssuer);
			FIssuerType = Source.IssuerType;
			FSubjectKeyIdentifier = Source.SubjectKeyIdentifier;
		}
		
		
		#region Properties
		public SBRDN.TElRelativeDistinguishedName Issuer
		{
			get { return FIssuer; }
		}
		
		public byte[] SerialNumber
		{
			get { return FSerialNumber; }
			set { FSerialNumber = value; }
		}
		
		public byte[] SubjectKeyIdentifier
		{
			get { return FSubjectKeyIdentifier; }
			set { FSubjectKeyIdentifier = value; }
		}
		
		public SBPKCS7.TSBPKCS7IssuerType IssuerType
		{
			get { return FIssuerType; }
			set { FIssuerType = value; }
		}
		#endregion

	}
}
