using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using SBX509;

// The crypto library's certificates: loads a certificate (the file given, DER or PEM, or one made here) and prints it.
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
		return 0;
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
