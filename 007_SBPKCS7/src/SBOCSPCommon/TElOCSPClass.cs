/*
 * Serves as a base for OCSP components, holding a requestor name it creates and owns, a signing
 * certificate storage it only references, an include-certificates flag and a certificate-needed
 * event.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBTypes;
using SBPKCS7;
using SBHashFunction;
using SBX509Ext;
using SBCustomCertStorage;
using SBSHA;
using SBConstants;
using SBX509;
using SBASN1;
using SBMessages;

namespace SBOCSPCommon
{
	[ StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto) ]
	public class TElOCSPClass : TSBControlBase
	{
		protected bool FDisposed = false;

		protected bool FIncludeCertificates;

		protected TElGeneralName FRequestorName;

		protected TElCustomCertStorage FSigningCertStorage;

		protected TSBOCSPCertificateNeededEvent FOnCertificateNeeded;

		/// <summary>
		/// The FDisposed flag makes repeat calls do nothing; only the requestor name is freed, and
		/// the base Dispose still runs if freeing throws.
		/// </summary>
		protected override void Dispose(bool Disposing)
		{
			if (!FDisposed)
			{
				try
				{
					if (Disposing)
					{
						object RequestorNameObj = FRequestorName;
						SBUtils.__Global.FreeAndNil(ref RequestorNameObj);
						FRequestorName = RequestorNameObj as TElGeneralName;
						System.GC.SuppressFinalize(this);
					}
					FDisposed = true;
				}
				finally
				{
					base.Dispose(Disposing);
				}
			}
		}

		/// <summary>
		/// Handlers are combined into one multicast delegate, so several subscribers can be
		/// attached and each removed on its own.
		/// </summary>
		public event TSBOCSPCertificateNeededEvent OnCertificateNeeded
		{
			add
			{
				FOnCertificateNeeded = System.Delegate.Combine(FOnCertificateNeeded, value) as TSBOCSPCertificateNeededEvent;
			}
			remove
			{
				FOnCertificateNeeded = System.Delegate.Remove(FOnCertificateNeeded, value) as TSBOCSPCertificateNeededEvent;
			}
		}

		protected void SetSigningCertStorage(TElCustomCertStorage Value)
		{
			FSigningCertStorage = Value;
		}

		public TElGeneralName RequestorName
		{
			get
			{
				return FRequestorName;
			}
		}

		public bool IncludeCertificates
		{
			get
			{
				return FIncludeCertificates;
			}

			set
			{
				FIncludeCertificates = value;
			}
		}

		public TElCustomCertStorage SigningCertStorage
		{
			get
			{
				return FSigningCertStorage;
			}
			set
			{
				SetSigningCertStorage(value);
			}
		}

		public TElOCSPClass(TSBComponentBase Owner)
		{
			// Created here so RequestorName has a value from construction until Dispose frees it.
			FRequestorName = new TElGeneralName();
		}
	}
}
