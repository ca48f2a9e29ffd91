using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using SBCRL;
using SBMessages;
using SBPKCS12;
using SBPKCS7;
using SBUtils;
using SBX509;

// The crypto library's certificates: loads a certificate (the file given, DER or PEM, or one made here) and prints it,
// saves a PKCS#7 signed-data structure, a PKCS#12 message and a CRL, and shows the licence check stopping the rest.
public static class SbCertsExample
{
	public static int Run(string[] args)
	{
		byte[] data = args.Length > 0 ? File.ReadAllBytes(args[0]) : MakeCertificate();
		TElX509Certificate cert = new TElX509Certificate();
		if (cert.LoadFromBufferPEM(data, "") != 0)
			cert.LoadFromBuffer(data);
		Console.WriteLine("subject:    " + cert.SubjectRDN.SaveToDNString());
		Console.WriteLine("issuer:     " + cert.IssuerRDN.SaveToDNString());
		Console.WriteLine("serial:     " + BitConverter.ToString(cert.SerialNumber));
		Console.WriteLine("valid:      " + cert.ValidFrom.ToString("u") + " .. " + cert.ValidTo.ToString("u"));
		byte[] blob;
		cert.GetPublicKeyBlob(out blob);
		Console.WriteLine("public key: algorithm " + cert.PublicKeyAlgorithm + ", " + cert.GetPublicKeySize() + " bits, " + blob.Length + " bytes");
		Console.WriteLine("self-signed: " + cert.SelfSigned + ", signature valid: " + cert.Validate());

		// a PKCS#7 signed-data structure built with the content classes and saved as DER
		TElPKCS7Message msg = new TElPKCS7Message();
		msg.ContentType = TSBPKCS7ContentType.ctSignedData;
		TElPKCS7SignedData signed = msg.SignedData;
		signed.Version = 1;
		signed.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
		signed.Content = Encoding.ASCII.GetBytes("hello");
		TElPKCS7Signer signer = signed[signed.AddSigner()];
		signer.Version = 1;
		for (int i = 0; i < cert.IssuerRDN.Count; i++)
			signer.Issuer.Issuer.Add(cert.IssuerRDN.get_OIDs(i), cert.IssuerRDN[i], cert.IssuerRDN.get_Tags(i));
		signer.Issuer.SerialNumber = cert.SerialNumber;
		signer.DigestAlgorithm = SBUtils.__Global.GetOIDByHashAlgorithm(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
		signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
		byte[] der = null;
		int size = 0;
		msg.SaveToBuffer(ref der, ref size);
		der = new byte[size];
		msg.SaveToBuffer(ref der, ref size);
		Console.WriteLine("pkcs#7:     signed data saved, " + size + " bytes: " + BitConverter.ToString(der, 0, 12) + "...");

		// a PKCS#12 message saved (its storages take certificates only with a licence key)
		TElPKCS12Message pfx = new TElPKCS12Message();
		pfx.Password = "secret";
		byte[] pfxDer;
		int res = pfx.SaveToBuffer(out pfxDer);
		Console.WriteLine("pkcs#12:    saved, result " + res + ", " + (pfxDer == null ? 0 : pfxDer.Length) + " bytes");

		// a CRL saves what it loaded; loading, like message signing, stops at the licence check
		TElCertificateRevocationList crl = new TElCertificateRevocationList(null);
		byte[] crlDer;
		Console.WriteLine("crl:        save result " + crl.SaveToBuffer(out crlDer) + " (nothing loaded)");
		Try("crl load", () => crl.LoadFromBuffer(der));
		Try("sign", () => { byte[] o = new byte[4096]; int n = o.Length; new TElMessageSigner().Sign(der, ref o, ref n, false); });
		return 0;
	}

	private static void Try(string job, Action run)
	{
		try
		{
			run();
			Console.WriteLine(job + ": done");
		}
		catch (EElLicenseError e)
		{
			Console.WriteLine(job + ": " + e.GetType().Name + ": " + e.Message);
		}
	}

	private static byte[] MakeCertificate()
	{
		using (RSA key = RSA.Create(2048))
		{
			CertificateRequest req = new CertificateRequest("CN=Example Root, O=Example Org, C=RU", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			req.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
			using (X509Certificate2 cert = req.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)))
				return cert.RawData;
		}
	}
}
