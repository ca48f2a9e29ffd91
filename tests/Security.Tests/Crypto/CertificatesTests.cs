using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SBX509;
using Xunit;

namespace Security.Tests.Crypto
{
	public class CertificatesTests
	{
		private static readonly DateTimeOffset NotBefore = new DateTimeOffset(2024, 1, 2, 3, 4, 5, TimeSpan.Zero);
		private static readonly DateTimeOffset NotAfter = new DateTimeOffset(2034, 1, 2, 3, 4, 5, TimeSpan.Zero);

		/// <summary>A CA certificate (self-signed, basic constraints CA) and a leaf it signed, both made here.</summary>
		internal static void MakeCertificates(out byte[] CaDer, out byte[] LeafDer)
		{
			using (RSA caKey = RSA.Create(2048))
			using (RSA leafKey = RSA.Create(2048))
			{
				CertificateRequest caReq = new CertificateRequest("CN=Test CA, O=Example Org, C=RU", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				caReq.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 1, true));
				caReq.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(caReq.PublicKey, false));
				using (X509Certificate2 ca = caReq.CreateSelfSigned(NotBefore, NotAfter))
				{
					CaDer = ca.RawData;
					CertificateRequest leafReq = new CertificateRequest("CN=leaf.example, O=Example Org", leafKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
					using (X509Certificate2 leaf = leafReq.Create(ca, NotBefore, NotAfter, new byte[] { 0x01, 0x23, 0x45 }))
						LeafDer = leaf.RawData;
				}
			}
		}

		private static TElX509Certificate Load(byte[] Der)
		{
			TElX509Certificate cert = new TElX509Certificate();
			cert.LoadFromBuffer(Der);
			return cert;
		}

		[Fact]
		public void LoadsTheFieldsOfACertificate()
		{
			byte[] caDer, leafDer;
			MakeCertificates(out caDer, out leafDer);
			TElX509Certificate leaf = Load(leafDer);

			Assert.Equal("leaf.example", leaf.SubjectName.CommonName);
			Assert.Equal("Example Org", leaf.SubjectName.Organization);
			Assert.Equal("Test CA", leaf.IssuerName.CommonName);
			Assert.Equal("RU", leaf.IssuerName.Country);
			Assert.Equal(3, leaf.IssuerRDN.Count);
			Assert.Equal(new byte[] { 0x01, 0x23, 0x45 }, leaf.SerialNumber);
			Assert.Equal(NotBefore.UtcDateTime, leaf.ValidFrom);
			Assert.Equal(NotAfter.UtcDateTime, leaf.ValidTo);
			Assert.Equal(3, leaf.Version);
			Assert.Equal(SBConstants.__Global.SB_CERT_ALGORITHM_ID_RSA_ENCRYPTION, leaf.PublicKeyAlgorithm);
			Assert.Equal(SBConstants.__Global.SB_CERT_ALGORITHM_SHA256_RSA_ENCRYPTION, leaf.SignatureAlgorithm);
			Assert.Equal(2048, leaf.GetPublicKeySize());
			Assert.False(leaf.SelfSigned);
			Assert.Equal(leafDer, leaf.CertificateBinary);
		}

		[Fact]
		public void ReadsExtensionsAndChecksSignatures()
		{
			byte[] caDer, leafDer;
			MakeCertificates(out caDer, out leafDer);
			TElX509Certificate ca = Load(caDer);
			TElX509Certificate leaf = Load(leafDer);

			Assert.True(ca.SelfSigned);
			Assert.True((ca.Extensions.Included & 256) == 256);
			Assert.True(ca.Extensions.BasicConstraints.CA);
			Assert.Equal(1, ca.Extensions.BasicConstraints.PathLenConstraint);
			Assert.True(ca.Validate());
			Assert.True(leaf.ValidateWithCA(ca));
			Assert.False(leaf.ValidateWithCA(leaf));
		}

		[Fact]
		public void ATamperedSignatureFailsValidation()
		{
			byte[] caDer, leafDer;
			MakeCertificates(out caDer, out leafDer);
			caDer[caDer.Length - 5] ^= 0x40;
			Assert.False(Load(caDer).Validate());
		}

		// RFC 5280 certificatePolicies: an empty qualifier before a CPS qualifier is skipped, not fatal.
		[Fact]
		public void PolicyQualifiersAfterAnEmptyOneAreRead()
		{
			System.Formats.Asn1.AsnWriter w = new System.Formats.Asn1.AsnWriter(System.Formats.Asn1.AsnEncodingRules.DER);
			using (w.PushSequence())
			using (w.PushSequence())
			{
				w.WriteObjectIdentifier("2.5.29.32.0");
				using (w.PushSequence())
				{
					w.PushSequence();
					w.PopSequence();
					using (w.PushSequence())
					{
						w.WriteObjectIdentifier("1.3.6.1.5.5.7.2.1");
						w.WriteCharacterString(System.Formats.Asn1.UniversalTagNumber.IA5String, "http://example.org/cps");
					}
				}
			}
			SBX509Ext.TElCertificatePoliciesExtension ext = new SBX509Ext.TElCertificatePoliciesExtension();
			ext.Value = w.Encode();
			Assert.Equal(1, ext.Count);
			Assert.Equal("http://example.org/cps", ext[0].CPSURI);
		}

		[Fact]
		public void APolicyWithoutACpsUriIsWrittenWithoutQualifiers()
		{
			SBX509Ext.TElSinglePolicyInformation policy = new SBX509Ext.TElSinglePolicyInformation();
			policy.PolicyIdentifier = new byte[] { 0x55, 0x1D, 0x20, 0x00 };
			byte[] written = new SBX509Ext.TElExtensionWriter(new SBX509Ext.TElCertificateExtensions()).WritePolicyInformation(policy);
			Assert.Equal(new byte[] { 0x30, 0x06, 0x06, 0x04, 0x55, 0x1D, 0x20, 0x00 }, written);
		}

		// RFC 5280 nameConstraints: a subtree list with no entries is left out, not written empty.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void NameConstraintsWriteOnlyTheSubtreeListsThatHaveEntries(bool Excluded)
		{
			SBX509Ext.TElCertificateExtensions exts = new SBX509Ext.TElCertificateExtensions();
			if (Excluded)
				exts.NameConstraints.ExcludedCount = 1;
			else
				exts.NameConstraints.PermittedCount = 1;
			SBX509Ext.TElGeneralName name = Excluded ? exts.NameConstraints.get_ExcludedSubtrees(0).Base : exts.NameConstraints[0].Base;
			name.NameType = SBX509Ext.TSBGeneralName.gnDNSName;
			name.DNSName = "example.org";
			System.Formats.Asn1.AsnReader ext = new System.Formats.Asn1.AsnReader(new SBX509Ext.TElExtensionWriter(exts).WriteExtensionNameConstraints(), System.Formats.Asn1.AsnEncodingRules.BER).ReadSequence();
			ext.ReadObjectIdentifier();
			ext.ReadBoolean();
			System.Formats.Asn1.AsnReader lists = new System.Formats.Asn1.AsnReader(ext.ReadOctetString(), System.Formats.Asn1.AsnEncodingRules.BER).ReadSequence();
			Assert.Equal(new System.Formats.Asn1.Asn1Tag(System.Formats.Asn1.TagClass.ContextSpecific, Excluded ? 1 : 0, true), lists.PeekTag());
			lists.ReadEncodedValue();
			Assert.False(lists.HasData);
		}

		// RFC 5280 GeneralSubtree: maximum MUST be absent; the reader takes an absent maximum as 0.
		[Fact]
		public void NameConstraintsWriteNoSubtreeMaximum()
		{
			SBX509Ext.TElCertificateExtensions exts = new SBX509Ext.TElCertificateExtensions();
			exts.NameConstraints.PermittedCount = 1;
			exts.NameConstraints[0].Base.NameType = SBX509Ext.TSBGeneralName.gnDNSName;
			exts.NameConstraints[0].Base.DNSName = "example.org";
			Org.BouncyCastle.Asn1.Asn1Sequence ext = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(new SBX509Ext.TElExtensionWriter(exts).WriteExtensionNameConstraints());
			byte[] value = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(ext[ext.Count - 1]).GetOctets();
			Assert.Null(Org.BouncyCastle.Asn1.X509.GeneralSubtree.GetInstance(Org.BouncyCastle.Asn1.X509.NameConstraints.GetInstance(value).PermittedSubtrees[0]).Maximum);
			SBX509Ext.TElNameConstraintsExtension read = new SBX509Ext.TElNameConstraintsExtension();
			read.Value = value;
			Assert.Equal(0, read[0].Maximum);
		}

		[Fact]
		public void ACustomExtensionKeepsItsOidWhenItsValueIsSetAfterIt()
		{
			SBX509Ext.TElCustomExtension ext = new SBX509Ext.TElCustomExtension();
			ext.OID = new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x15, 0x14 };
			ext.Value = new byte[] { 0x04, 0x01, 0x07 };
			Assert.Equal(new byte[] { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x15, 0x14 }, ext.OID);
			Assert.Equal(new byte[] { 0x04, 0x01, 0x07 }, ext.Value);
		}

		// RFC 5280 CRLReason: privilegeWithdrawn is 9, aACompromise is 10 (flags 512 and 1024 here).
		[Theory]
		[InlineData(9, 512)]
		[InlineData(10, 1024)]
		public void AReasonCodeKeepsItsReasonWhenSavedAgain(byte Code, int Reason)
		{
			SBCRL.TElReasonCodeCRLExtension ext = new SBCRL.TElReasonCodeCRLExtension();
			ext.Value = new byte[] { 0x0A, 0x01, Code };
			Assert.Equal(Reason, ext.Reason);
			Assert.Equal(new byte[] { 0x0A, 0x01, Code }, ext.Value);
		}

		[Fact]
		public void ACrlAuthorityKeyIdentifierKeepsItsIssuerWhenSavedAgain()
		{
			byte[] der = X509AuthorityKeyIdentifierExtension.Create(new byte[] { 1, 2, 3, 4 }, new X500DistinguishedName("CN=Test CA"), new byte[] { 0x01, 0x23 }).RawData;
			SBCRL.TElAuthorityKeyIdentifierCRLExtension ext = new SBCRL.TElAuthorityKeyIdentifierCRLExtension();
			ext.Value = der;
			Assert.True(ext.IssuerSet);
			Assert.Equal(der, ext.Value);
		}

		// RFC 5280 ReasonFlags: keyCompromise is bit 1, privilegeWithdrawn bit 7, aACompromise bit 8 (flags 2, 512, 1024 here).
		[Theory]
		[InlineData(2 | 512, Org.BouncyCastle.Asn1.X509.ReasonFlags.KeyCompromise | Org.BouncyCastle.Asn1.X509.ReasonFlags.PrivilegeWithdrawn)]
		[InlineData(2 | 1024, Org.BouncyCastle.Asn1.X509.ReasonFlags.KeyCompromise | Org.BouncyCastle.Asn1.X509.ReasonFlags.AACompromise)]
		public void DistributionPointReasonsAreWrittenAsReasonFlagsAndReadBack(int Reasons, int Bits)
		{
			SBX509Ext.TElCertificateExtensions exts = new SBX509Ext.TElCertificateExtensions();
			exts.CRLDistributionPoints.Count = 1;
			exts.CRLDistributionPoints[0].ReasonFlags = Reasons;
			exts.CRLDistributionPoints[0].Included = 4;
			Org.BouncyCastle.Asn1.Asn1Sequence ext = Org.BouncyCastle.Asn1.Asn1Sequence.GetInstance(new SBX509Ext.TElExtensionWriter(exts).WriteExtensionCRLDistributionPoints());
			byte[] value = Org.BouncyCastle.Asn1.Asn1OctetString.GetInstance(ext[ext.Count - 1]).GetOctets();
			Assert.Equal(Bits, Org.BouncyCastle.Asn1.X509.CrlDistPoint.GetInstance(value).GetDistributionPoints()[0].Reasons.IntValue);
			SBX509Ext.TElCRLDistributionPointsExtension read = new SBX509Ext.TElCRLDistributionPointsExtension();
			read.Value = value;
			Assert.Equal(Reasons, read[0].ReasonFlags);
		}

		[Fact]
		public void LoadsPemAndRefusesAnythingElse()
		{
			byte[] caDer, leafDer;
			MakeCertificates(out caDer, out leafDer);
			string pem = "-----BEGIN CERTIFICATE-----\n" + Convert.ToBase64String(leafDer, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n";
			TElX509Certificate cert = new TElX509Certificate();
			Assert.Equal(0, cert.LoadFromStreamPEM(new MemoryStream(Encoding.ASCII.GetBytes(pem)), "", 0));
			Assert.Equal(leafDer, cert.CertificateBinary);

			Assert.NotEqual(0, new TElX509Certificate().LoadFromBufferPEM(Encoding.ASCII.GetBytes("no certificate here"), ""));
			Assert.Throws<SBUtils.EElCertificateError>(() => Load(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00 }));
		}
	}
}
