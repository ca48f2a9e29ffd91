using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;
namespace SBX509Ext
{
  /// <summary>
  ///  Represents a block of extensions in an X.509 certificate.
  /// </summary>
  /// <remarks> 
  ///  Use this class to manage the X.509 extensions for a particular X.509 certificate.
  /// </remarks>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public class TElCertificateExtensions : TSBDisposableBase
  {
    #region Internal variables
    /// <summary>
    ///  Contains the Authority Key Identifier extension.
		/// </summary>
		protected internal TElAuthorityKeyIdentifierExtension FAuthorityKeyIdentifier;

    /// <summary>
    ///  Contains the Subject Key Identifier extension.
		/// </summary>
		protected internal TElSubjectKeyIdentifierExtension FSubjectKeyIdentifier;

    /// <summary>
    ///  Contains the Key Usage extension.
		/// </summary>
		protected internal TElKeyUsageExtension FKeyUsage;

    /// <summary>
    ///  Contains the Private Key Usage Period extension.
		/// </summary>
		protected internal TElPrivateKeyUsagePeriodExtension FPrivateKeyUsagePeriod;

    /// <summary>
    ///  Contains the Certificate Policies extension.
		/// </summary>
		protected internal TElCertificatePoliciesExtension FCertificatePolicies;

    /// <summary>
    ///  Contains the Policy Mappings extension.
		/// </summary>
		protected internal TElPolicyMappingsExtension FPolicyMappings;

    /// <summary>
    ///  Contains the Subject Alternative Name extension.
		/// </summary>
		protected internal TElAlternativeNameExtension FSubjectAlternativeName;

    /// <summary>
    ///  Contains the Issuer Alternative Name extension.
		/// </summary>
		protected internal TElAlternativeNameExtension FIssuerAlternativeName;

    /// <summary>
    ///  Contains the Basic Constraints extension.
		/// </summary>
		protected internal TElBasicConstraintsExtension FBasicConstraints;

    /// <summary>
    ///  Contains the Name Constraints extension.
		/// </summary>
		protected internal TElNameConstraintsExtension FNameConstraints;

    /// <summary>
    ///  Contains the Policy Constraints extension.
		/// </summary>
		protected internal TElPolicyConstraintsExtension FPolicyConstraints;

    /// <summary>
    ///  Contains the Extended Key Usage extension.
		/// </summary>
		protected internal TElExtendedKeyUsageExtension FExtendedKeyUsage;

    /// <summary>
    ///  Contains the CRL Distribution Point extension.
		/// </summary>
		protected internal TElCRLDistributionPointsExtension FCRLDistributionPoints;

    /// <summary>
    ///  Contains the Authority Information Access extension.
		/// </summary>
		protected internal TElAuthorityInformationAccessExtension FAuthorityInformationAccess;

    /// <summary>
    ///  Contains the Netscape Cert Type extension.
		/// </summary>
		protected internal TElNetscapeCertTypeExtension FNetscapeCertType;

    /// <summary>
    ///  Contains the Netscape Comment extension.
		/// </summary>
		protected internal TElNetscapeComment FNetscapeComment;

    /// <summary>
    ///  Contains the Netscape CA Policy extension.
		/// </summary>
		protected internal TElNetscapeCAPolicy FNetscapeCAPolicy;

    /// <summary>
    ///  Contains the Netscape CA Revocation URL extension.
		/// </summary>
		protected internal TElNetscapeCARevokeURL FNetscapeCARevokeURL;

    /// <summary>
    ///  Contains the Netscape Revocation URL extension.
		/// </summary>
		protected internal TElNetscapeRevokeURL FNetscapeRevokeURL;

    /// <summary>
    ///  Contains the Netscape Server Name extension.
		/// </summary>
		protected internal TElNetscapeServerName FNetscapeServerName;

    /// <summary>
    ///  Contains the Netscape Base URL extension.
		/// </summary>
		protected internal TElNetscapeBaseURL FNetscapeBaseURL;

    /// <summary>
    ///  Contains the Netscape Renewal URL extension.
		/// </summary>
		protected internal TElNetscapeRenewalURL FNetscapeRenewalURL;

    /// <summary>
    ///  Contains the Netscape Common Name extension.
		/// </summary>
		protected internal TElCommonName FCommonName;

    /// <summary>
    ///  Contains the Subject Directory Attributes extension.
		/// </summary>
		protected internal TElSubjectDirectoryAttributesExtension FSubjectDirectoryAttributes;

    /// <summary>
    ///  Contains the internal flag of the presence of the extensions.
		/// </summary>
		protected internal int FIncluded;

    /// <summary>
    ///  Contains the extensions that are not known to the class.
		/// </summary>
		protected internal ArrayList FOtherList;

    /// <summary>
    ///  Clears other extensions list.
		/// </summary>
		protected internal void ClearOtherList() =>
			this.FOtherList.Clear();

		/// <summary>
    ///  Returns the number of the unknown extensions.
		/// </summary>
		protected internal int GetOtherCount() =>
			FOtherList.Count;

		/// <summary>
    ///  Sets the number of the unknown extensions.
		/// </summary>
		protected internal void SetOtherCount(int Value)
		{
			// Shrinking removes from the end one entry at a time, so the remaining indices keep
			// their positions. For example, 4 entries with Value 1 leaves only index 0.
			if (Value < FOtherList.Count)
				while (FOtherList.Count > Value)
				{
					TElCustomExtension o = FOtherList[FOtherList.Count - 1] as TElCustomExtension;
					FOtherList.RemoveAt(FOtherList.Count - 1);
				}
			else if (Value > FOtherList.Count)
				while (FOtherList.Count < Value)
				{
					// Growing appends blank TElCustomExtension objects, which the caller is
					// expected to fill in through the indexer.
					FOtherList.Add(new TElCustomExtension());
				}
		}
		#endregion

		#region Internal functions
    protected override void Dispose(bool Disposing)
    {
			if (!em)
			{
				try
				{
					if (Disposing)
					{
						// Each owned extension is freed and its field is set to null through the
						// ref round-trip, so later access sees null rather than a disposed object.
						object o = FAuthorityKeyIdentifier;
						SBUtils.__Global.FreeAndNil(ref o);
						FAuthorityKeyIdentifier = o as TElAuthorityKeyIdentifierExtension;
						
						o = FKeyUsage;
						SBUtils.__Global.FreeAndNil(ref o);
						FKeyUsage = o as TElKeyUsageExtension;
	
						o = FPrivateKeyUsagePeriod;
						SBUtils.__Global.FreeAndNil(ref o);
						FPrivateKeyUsagePeriod = o as TElPrivateKeyUsagePeriodExtension;

						o = FSubjectAlternativeName;
						SBUtils.__Global.FreeAndNil(ref o);
						FSubjectAlternativeName = o as TElAlternativeNameExtension;

						o = FIssuerAlternativeName;
						SBUtils.__Global.FreeAndNil(ref o);
						FIssuerAlternativeName = o as TElAlternativeNameExtension;

						o = FBasicConstraints;
						SBUtils.__Global.FreeAndNil(ref o);
						FBasicConstraints = o as TElBasicConstraintsExtension;

						o = FExtendedKeyUsage;
						SBUtils.__Global.FreeAndNil(ref o);
						FExtendedKeyUsage = o as TElExtendedKeyUsageExtension;

						o = FPolicyMappings;
						SBUtils.__Global.FreeAndNil(ref o);
						FPolicyMappings = o as TElPolicyMappingsExtension;

						o = FNameConstraints;
						SBUtils.__Global.FreeAndNil(ref o);
						FNameConstraints = o as TElNameConstraintsExtension;

						o = FPolicyConstraints;
						SBUtils.__Global.FreeAndNil(ref o);
						FPolicyConstraints = o as TElPolicyConstraintsExtension;

						o = FSubjectKeyIdentifier;
						SBUtils.__Global.FreeAndNil(ref o);
						FSubjectKeyIdentifier = o as TElSubjectKeyIdentifierExtension;

						o = FCertificatePolicies;
						SBUtils.__Global.FreeAndNil(ref o);
						FCertificatePolicies = o as TElCertificatePoliciesExtension;

						o = FCRLDistributionPoints;
						SBUtils.__Global.FreeAndNil(ref o);
						FCRLDistributionPoints = o as TElCRLDistributionPointsExtension;

						o = FAuthorityInformationAccess;
						SBUtils.__Global.FreeAndNil(ref o);
						FAuthorityInformationAccess = o as TElAuthorityInformationAccessExtension;

						o = FNetscapeCertType;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeCertType = o as TElNetscapeCertTypeExtension;

						o = FNetscapeCAPolicy;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeCAPolicy = o as TElNetscapeCAPolicy;

						o = FNetscapeCARevokeURL;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeCARevokeURL = o as TElNetscapeCARevokeURL;
	
						o = FNetscapeRevokeURL;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeRevokeURL = o as TElNetscapeRevokeURL;

						o = FNetscapeServerName;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeServerName = o as TElNetscapeServerName;

						o = FNetscapeBaseURL;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeBaseURL = o as TElNetscapeBaseURL;

						o = FNetscapeRenewalURL;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeRenewalURL = o as TElNetscapeRenewalURL;

						o = FNetscapeComment;
						SBUtils.__Global.FreeAndNil(ref o);
						FNetscapeComment = o as TElNetscapeComment;

						o = FCommonName;
						SBUtils.__Global.FreeAndNil(ref o);
						FCommonName = o as TElCommonName;

						// Every extension created in the constructor is freed here, so a new field
						// needs a matching entry in both places.
						o = FSubjectDirectoryAttributes;
						SBUtils.__Global.FreeAndNil(ref o);
						FSubjectDirectoryAttributes = o as TElSubjectDirectoryAttributesExtension;

						// The unknown-extension list is emptied before the list object itself is
						// freed.
						this.ClearOtherList();
						o = FOtherList;
						SBUtils.__Global.FreeAndNil(ref o);
						FOtherList = o as ArrayList;
					}
				}
				finally
				{
					// Base disposal runs even if freeing one of the extensions throws.
					base.Dispose(Disposing);
				}
			}
		}

    [EditorBrowsable(EditorBrowsableState.Never)]
		public TElCustomExtension GetOtherExtensions(int Index) =>
			FOtherList[Index] as TElCustomExtension;

    /// <summary>
    ///  Constructs an object ot the <see cref="TElCertificateExtensions"/> class.
    /// </summary>
    public TElCertificateExtensions()
    {
      // Every known extension object is created up front, so the properties never return null
      // before disposal. A certificate that lacks an extension is represented by the Included
      // mask, not by a missing object.
      FAuthorityKeyIdentifier = new TElAuthorityKeyIdentifierExtension();
      FSubjectKeyIdentifier = new TElSubjectKeyIdentifierExtension();
      FKeyUsage = new TElKeyUsageExtension();
      FPrivateKeyUsagePeriod = new TElPrivateKeyUsagePeriodExtension();
      // The same class serves both alternative-name extensions. The constructor flag makes one the
      // subject variant (false) and the other the issuer variant (true).
      FSubjectAlternativeName = new TElAlternativeNameExtension(false);
      FIssuerAlternativeName = new TElAlternativeNameExtension(true);
      FBasicConstraints = new TElBasicConstraintsExtension();
      FExtendedKeyUsage = new TElExtendedKeyUsageExtension();
      FPolicyMappings = new TElPolicyMappingsExtension();
      FNameConstraints = new TElNameConstraintsExtension();
      FPolicyConstraints = new TElPolicyConstraintsExtension();
      FCertificatePolicies = new TElCertificatePoliciesExtension();
      FCRLDistributionPoints = new TElCRLDistributionPointsExtension();
      FAuthorityInformationAccess = new TElAuthorityInformationAccessExtension();
      FNetscapeCertType = new TElNetscapeCertTypeExtension();
      FNetscapeCAPolicy = new TElNetscapeCAPolicy();
      FNetscapeCARevokeURL = new TElNetscapeCARevokeURL();
      FNetscapeRevokeURL = new TElNetscapeRevokeURL();
      FNetscapeServerName = new TElNetscapeServerName();
      FNetscapeBaseURL = new TElNetscapeBaseURL();
      FNetscapeRenewalURL = new TElNetscapeRenewalURL();
      FNetscapeComment = new TElNetscapeComment();
      FCommonName = new TElCommonName();
      FSubjectDirectoryAttributes = new TElSubjectDirectoryAttributesExtension();

      // The unknown extensions list starts empty. OtherCount or parsing code adds entries to it.
      FOtherList = new ArrayList();
    }
		#endregion

    /// <summary>
    ///  Removes the unknown extension from the extensions.
    /// </summary>
    /// <param name="Index"> 
    ///  The index if the unknown extension to remove. 
    /// </param>
    /// <returns> 
    ///  The <c>True</c> value is returned if the unknown extension was removed successfully,
    ///  <c>False</c> otherwise.
    /// </returns>
    public bool RemoveOther(int Index)
    {
      // An index at or past the end returns false instead of throwing. For example, with 3
      // entries, RemoveOther(3) returns false.
      if (Index < FOtherList.Count)
      {
			  FOtherList.RemoveAt(Index);
        return true;
      }
      else
        return false;
    }

    /// <summary>
    ///  Clears all extensions.
    /// </summary>
	  public void ClearExtensions()
    {
      // Each extension object is cleared in place rather than recreated, so references previously
      // handed out through the properties stay valid.
      this.FAuthorityKeyIdentifier.Clear();
      this.FSubjectKeyIdentifier.Clear();
      this.FKeyUsage.Clear();
      this.FPrivateKeyUsagePeriod.Clear();
      this.FCertificatePolicies.Clear();
      this.FPolicyMappings.Clear();
      this.FSubjectAlternativeName.Clear();
      this.FIssuerAlternativeName.Clear();
      this.FBasicConstraints.Clear();
      this.FNameConstraints.Clear();
      this.FPolicyConstraints.Clear();
      this.FExtendedKeyUsage.Clear();
      this.FCRLDistributionPoints.Clear();
      this.FAuthorityInformationAccess.Clear();
      this.FNetscapeCertType.Clear();
      this.FNetscapeComment.Clear();
      this.FNetscapeCAPolicy.Clear();
      this.FNetscapeCARevokeURL.Clear();
      this.FNetscapeRevokeURL.Clear();
      this.FNetscapeServerName.Clear();
      this.FNetscapeBaseURL.Clear();
      this.FNetscapeRenewalURL.Clear();
      this.FCommonName.Clear();
      this.FSubjectDirectoryAttributes.Clear();
      // Unknown extensions are removed from the list entirely, while the known ones are only
      // reset.
      this.ClearOtherList();

		  // Resetting the mask marks every extension as not included. Without it, cleared
		  // extensions would still be flagged as present.
		  FIncluded = 0;
    }

		#region Public properties
    /// <summary>
    ///  Returns the reference to the Authority Key Identifier extension.
    /// </summary>
    public TElAuthorityKeyIdentifierExtension AuthorityKeyIdentifier
    {
			get => FAuthorityKeyIdentifier;
    }

    /// <summary>
    ///  Returns the reference to the Subject Key Identifier extension.
    /// </summary>
    public TElSubjectKeyIdentifierExtension SubjectKeyIdentifier
    {
			get => FSubjectKeyIdentifier;
    }

    /// <summary>
    ///  Returns the reference to the Key Usage extension.
    /// </summary>
    public TElKeyUsageExtension KeyUsage
    {
			get => FKeyUsage;
			// The setter replaces the reference. The object assigned becomes the one that Dispose
			// frees, and the previous object is no longer freed by this class.
			set => FKeyUsage = value;
    }

    /// <summary>
    ///  Returns the reference to the Private Key Usage Period extension.
    /// </summary>
    /// <remarks> 
    ///  See <see cref="SBX509Ext.TElPrivateKeyUsagePeriodExtension"/> for more details.
    /// </remarks>
    public TElPrivateKeyUsagePeriodExtension PrivateKeyUsagePeriod
    {
			get => FPrivateKeyUsagePeriod;
			set => FPrivateKeyUsagePeriod = value;
    }

    /// <summary>
    ///  Returns the reference to the Certificate Policies extension.
    /// </summary>
    public TElCertificatePoliciesExtension CertificatePolicies
    {
			get => FCertificatePolicies;
    }

    /// <summary>
    ///  Returns the reference to the Policy Mappings extension.
    /// </summary>
    public TElPolicyMappingsExtension PolicyMappings
    {
			get => FPolicyMappings;
			set => FPolicyMappings = value;
    }

    /// <summary>
    ///  Returns the reference to Subject Alternative Name extension.
    /// </summary>
    public TElAlternativeNameExtension SubjectAlternativeName
    {
			get => FSubjectAlternativeName;
			set => FSubjectAlternativeName = value;
    }

    /// <summary>
    ///  Returns the reference to the Issuer Alternative Name extension.
    /// </summary>
    public TElAlternativeNameExtension IssuerAlternativeName
    {
			get => FIssuerAlternativeName;
			set => FIssuerAlternativeName = value;
    }

    /// <summary>
    ///  Returns the reference to Basic Constraints extension.
    /// </summary>
    public TElBasicConstraintsExtension BasicConstraints
    {
			get => FBasicConstraints;
			set => FBasicConstraints = value;
    }

    /// <summary>
    ///  Returns the reference to the Name Constraints extension.
    /// </summary>
    public TElNameConstraintsExtension NameConstraints
    {
			get => FNameConstraints;
    }

    /// <summary>
    ///  Returns the reference to the Policy Constraints extension.
    /// </summary>
    public TElPolicyConstraintsExtension PolicyConstraints
    {
			get => FPolicyConstraints;
			set => FPolicyConstraints = value;
    }

    /// <summary>
    ///  Returns the reference to the Extended Key Usage extension.
    /// </summary>
    public TElExtendedKeyUsageExtension ExtendedKeyUsage
    {
			get => FExtendedKeyUsage;
    }

    /// <summary>
    ///  Returns the reference to the CRL Distribution Points extension.
    /// </summary>
    public TElCRLDistributionPointsExtension CRLDistributionPoints
    {
			get => FCRLDistributionPoints;
    }

    /// <summary>
    ///  Returns the reference to the Authority Information Access extension.
    /// </summary>
    public TElAuthorityInformationAccessExtension AuthorityInformationAccess
    {
			get => FAuthorityInformationAccess;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Cert Type extension.
    /// </summary>
    public TElNetscapeCertTypeExtension NetscapeCertType
    {
			get => FNetscapeCertType;
			set => FNetscapeCertType = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Comment extension.
    /// </summary>
    public TElNetscapeComment NetscapeComment
    {
			get => FNetscapeComment;
			set => FNetscapeComment = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Base URL extension.
    /// </summary>
    public TElNetscapeBaseURL NetscapeBaseURL
    {
			get => FNetscapeBaseURL;
			set => FNetscapeBaseURL = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Revocation URL extension.
    /// </summary>
    public TElNetscapeRevokeURL NetscapeRevokeURL
    {
			get => FNetscapeRevokeURL;
			set => FNetscapeRevokeURL = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape CA Revocation URL extension.
    /// </summary>
    public TElNetscapeCARevokeURL NetscapeCARevokeURL
    {
			get => FNetscapeCARevokeURL;
			set => FNetscapeCARevokeURL = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Renewal URL extension.
    /// </summary>
    public TElNetscapeRenewalURL NetscapeRenewalURL
    {
			get => FNetscapeRenewalURL;
			set => FNetscapeRenewalURL = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape CA Policy extension.
    /// </summary>
    public TElNetscapeCAPolicy NetscapeCAPolicy
    {
			get => FNetscapeCAPolicy;
			set => FNetscapeCAPolicy = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Server Name extension.
    /// </summary>
    public TElNetscapeServerName NetscapeServerName
    {
			get => FNetscapeServerName;
			set => FNetscapeServerName = value;
    }

    /// <summary>
    ///  Returns the reference to the Netscape Common Name extension.
    /// </summary>
    public TElCommonName CommonName
    {
			get => FCommonName;
			set => FCommonName = value;
    }

    /// <summary>
    ///  Returns the reference to the Subject Directory Attributes extension.
    /// </summary>
    /// <remarks> 
    ///  See <see cref="SBX509Ext.TElSubjectDirectoryAttributesExtension"/> for more details.
    /// </remarks>
    public TElSubjectDirectoryAttributesExtension SubjectDirectoryAttributes =>
			FSubjectDirectoryAttributes;

    /// <summary>
    ///  Returns the reference to the unknown extensions.
    /// </summary>
    /// <remarks> 
    ///  The unknown extension is the extension whose OID is not pre-defined in the class.
    /// </remarks>
    [IndexerName("OtherExtensions")]
    public TElCustomExtension this[int Index] =>
      GetOtherExtensions(Index);

    /// <summary>
    ///  Returns the count of the unknown, i.e. not pre-defined, extensions in the template.
    /// </summary>
    public int OtherCount
    {
			// Setting the count adds blank entries or removes trailing ones. See SetOtherCount.
			get => GetOtherCount();
			set => SetOtherCount(value);
    }

    /// <summary>
    ///  Contains the masks that set which extensions are included in certificate. Set bits to include.
    /// </summary>
    public int Included
    {
			// This is a bit mask of included extensions. ClearExtensions sets it to 0, and the
			// bits can be set without changing the extension objects themselves.
			get => FIncluded;
			set => FIncluded = value;
    }
		#endregion
  }
}
