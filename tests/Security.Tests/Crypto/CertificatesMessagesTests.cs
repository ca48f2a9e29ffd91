using System;
using System.Collections.Generic;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using SBCustomCertStorage;
using SBMessages;
using SBPKCS7;
using SBUtils;
using SBX509;
using Xunit;

namespace Security.Tests.Crypto
{
	public class CertificatesMessagesTests
	{
		private static TElX509Certificate Leaf()
		{
			byte[] caDer, leafDer;
			CertificatesTests.MakeCertificates(out caDer, out leafDer);
			TElX509Certificate cert = new TElX509Certificate();
			cert.LoadFromBuffer(leafDer);
			return cert;
		}

		[Fact]
		public void SavesASignedDataStructureAsDer()
		{
			TElX509Certificate cert = Leaf();
			TElPKCS7Message msg = new TElPKCS7Message();
			msg.ContentType = TSBPKCS7ContentType.ctSignedData;
			TElPKCS7SignedData data = msg.SignedData;
			data.Version = 1;
			data.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			data.Content = Encoding.ASCII.GetBytes("hello");
			TElPKCS7Signer signer = data[data.AddSigner()];
			signer.Version = 1;
			for (int i = 0; i < cert.IssuerRDN.Count; i++)
				signer.Issuer.Issuer.Add(cert.IssuerRDN.get_OIDs(i), cert.IssuerRDN[i], cert.IssuerRDN.get_Tags(i));
			signer.Issuer.SerialNumber = cert.SerialNumber;
			signer.DigestAlgorithm = SBUtils.__Global.GetOIDByHashAlgorithm(SBConstants.__Global.SB_ALGORITHM_DGST_SHA256);
			signer.DigestEncryptionAlgorithm = SBConstants.__Global.SB_OID_RSAENCRYPTION;
			signer.EncryptedDigest = new byte[] { 1, 2, 3 };
			byte[] buf = null;
			int size = 0;
			msg.SaveToBuffer(ref buf, ref size);
			buf = new byte[size];
			Assert.True(msg.SaveToBuffer(ref buf, ref size));

			ContentInfo info = ContentInfo.GetInstance(Asn1Object.FromByteArray(SBUtils.__Global.CloneBuffer(buf, 0, size)));
			Assert.Equal("1.2.840.113549.1.7.2", info.ContentType.Id);
			SignedData sd = SignedData.GetInstance(info.Content);
			Assert.Equal("hello", Encoding.ASCII.GetString(((Asn1OctetString)sd.EncapContentInfo.Content).GetOctets()));
			Assert.Equal("2.16.840.1.101.3.4.2.1", AlgorithmOf(sd.DigestAlgorithms[0]));
			SignerInfo si = SignerInfo.GetInstance(sd.SignerInfos[0]);
			IssuerAndSerialNumber issuer = IssuerAndSerialNumber.GetInstance(si.SignerID.ID);
			Assert.Equal("C=RU,O=Example Org,CN=Test CA", issuer.Issuer.ToString());
			Assert.Equal(new byte[] { 0x01, 0x23, 0x45 }, issuer.SerialNumber.Value.ToByteArray());
			Assert.Equal(new byte[] { 1, 2, 3 }, si.EncryptedDigest.GetOctets());
		}

		[Fact]
		public void SavesAuthenticatedDataWithItsOwnVersion()
		{
			TElPKCS7Message msg = new TElPKCS7Message();
			msg.ContentType = TSBPKCS7ContentType.ctAuthenticatedData;
			msg.AuthenticatedData.Version = 3;
			msg.AuthenticatedData.MacAlgorithm = SBConstants.__Global.SB_OID_HMACSHA256;
			msg.AuthenticatedData.ContentType = SBPKCS7.__Global.SB_OID_PKCS7_DATA;
			byte[] buf = null;
			int size = 0;
			msg.SaveToBuffer(ref buf, ref size);
			buf = new byte[size];
			Assert.True(msg.SaveToBuffer(ref buf, ref size));

			ContentInfo info = ContentInfo.GetInstance(Asn1Object.FromByteArray(SBUtils.__Global.CloneBuffer(buf, 0, size)));
			Assert.Equal(3, AuthenticatedData.GetInstance(info.Content).Version.IntValueExact);
		}

		[Fact]
		public void JksStoreWithNonAsciiPasswordOpensInBouncyCastleAndKeepsTheEntryTime()
		{
			SBJKS.TElJKS jks = new SBJKS.TElJKS();
			jks.AddTrustedCertificate(Leaf());
			System.IO.MemoryStream saved = Saved(jks, "пароль");

			Org.BouncyCastle.Security.JksStore store = new Org.BouncyCastle.Security.JksStore();
			store.Load(saved, "пароль".ToCharArray());
			Assert.Equal(1, store.Count);
			DateTime? created = store.GetCreationDate(jks.GetAlias(0));
			Assert.True(created.HasValue);
			Assert.InRange((DateTime.UtcNow - created.Value.ToUniversalTime()).TotalMinutes, -1, 1);
		}

		[Fact]
		public void Pkcs12SavedWithDefaultsUsesSeveralMacIterations()
		{
			SBPKCS12.TElPKCS12Message pfx = new SBPKCS12.TElPKCS12Message();
			pfx.Password = "secret";
			byte[] der;
			Assert.Equal(0, pfx.SaveToBuffer(out der));

			Org.BouncyCastle.Asn1.Pkcs.Pfx parsed = Org.BouncyCastle.Asn1.Pkcs.Pfx.GetInstance(Asn1Object.FromByteArray(der));
			Assert.Equal(2048, parsed.MacData.IterationCount.IntValue);
		}

		[Fact]
		public void JksStoreWrittenByBouncyCastleLoadsFromAStreamWithItsCertificate()
		{
			TElX509Certificate cert = Leaf();
			Org.BouncyCastle.Security.JksStore store = new Org.BouncyCastle.Security.JksStore();
			store.SetCertificateEntry("leaf", new Org.BouncyCastle.X509.X509Certificate(cert.CertificateBinary));
			System.IO.MemoryStream saved = new System.IO.MemoryStream();
			store.Save(saved, "changeit".ToCharArray());

			SBJKS.TElJKS jks = new SBJKS.TElJKS();
			saved.Position = 0;
			Assert.Equal(0, jks.LoadFromStream(saved, "changeit"));
			Assert.Equal(cert.CertificateBinary, jks.GetTrustedCertificate(0).CertificateBinary);
		}

		[Fact]
		public void JksStoreSavesANonAsciiAliasAsUtf8()
		{
			SBJKS.TElJKS jks = new SBJKS.TElJKS();
			jks.AddTrustedCertificate(Leaf());
			jks.SetAlias(0, "сертификат");
			System.IO.MemoryStream saved = Saved(jks, "changeit");
			byte[] buf = new byte[jks.GetSaveBufferSize()];
			int pos = 0;
			Assert.Equal(0, jks.SaveToBuffer(ref buf, buf.Length, ref pos, "changeit"));
			Assert.Equal(saved.ToArray(), buf);
			Assert.Equal(Encoding.UTF8.GetBytes("\0\u0014сертификат"), SBUtils.__Global.CloneBuffer(buf, 16, 22));

			SBJKS.TElJKS loaded = new SBJKS.TElJKS();
			pos = 0;
			Assert.Equal(0, loaded.LoadFromBuffer(buf, buf.Length, ref pos, "changeit"));
			Assert.Equal("сертификат", loaded.GetAlias(0));
		}

		[Fact]
		public void JksStoreLoadsFromAStreamUnderAnotherPasswordWhenTheSignatureIsIgnored()
		{
			SBJKS.TElJKS jks = new SBJKS.TElJKS();
			jks.AddTrustedCertificate(Leaf());
			System.IO.MemoryStream saved = Saved(jks, "changeit");

			SBJKS.TElJKS loaded = new SBJKS.TElJKS();
			loaded.IgnoreBadStorageSignature = true;
			Assert.Equal(0, loaded.LoadFromStream(saved, "another"));
		}

		// The store saved to a stream, rewound for reading.
		static System.IO.MemoryStream Saved(SBJKS.TElJKS Jks, string Password)
		{
			System.IO.MemoryStream saved = new System.IO.MemoryStream();
			Assert.Equal(0, Jks.SaveToStream(saved, Password));
			saved.Position = 0;
			return saved;
		}

		[Fact]
		public void JksStoreWithAPrivateKeyIsMeasuredUpToTheLicenceRefusal()
		{
			SBJKS.TElJKS jks = new SBJKS.TElJKS();
			jks.AddPrivateKey("secret", new byte[] { 1, 2, 3 });
			Assert.Throws<EElLicenseError>(() => jks.GetSaveBufferSize());
		}

		[Fact]
		public void Pkcs12CertificateBagCarriesTheStandardLocalKeyIdAttribute()
		{
			Pkcs12Message pfx = new Pkcs12Message();
			pfx.Password = "secret";
			Org.BouncyCastle.Asn1.Pkcs.EncryptedData data = Org.BouncyCastle.Asn1.Pkcs.EncryptedData.GetInstance(
				ContentInfo.GetInstance(Asn1Object.FromByteArray(pfx.CertBag(Leaf().CertificateBinary))).Content);
			Org.BouncyCastle.Crypto.IBufferedCipher cipher = (Org.BouncyCastle.Crypto.IBufferedCipher)Org.BouncyCastle.Security.PbeUtilities.CreateEngine(data.EncryptionAlgorithm);
			cipher.Init(false, Org.BouncyCastle.Security.PbeUtilities.GenerateCipherParameters(data.EncryptionAlgorithm, "secret".ToCharArray()));
			Org.BouncyCastle.Asn1.Pkcs.SafeBag bag = Org.BouncyCastle.Asn1.Pkcs.SafeBag.GetInstance(Asn1Sequence.GetInstance(cipher.DoFinal(data.Content.GetOctets()))[0]);
			Assert.Equal("1.2.840.113549.1.9.21", Org.BouncyCastle.Asn1.Pkcs.AttributePkcs.GetInstance(bag.BagAttributes[0]).AttrType.Id);
		}

		private sealed class Pkcs12Message : SBPKCS12.TElPKCS12Message
		{
			public byte[] CertBag(byte[] Cert)
			{
				byte[] buf = new byte[8192];
				int size = buf.Length;
				Assert.Equal(0, SaveCertBag(Cert, ref buf, ref size));
				return SBUtils.__Global.CloneBuffer(buf, 0, size);
			}
		}

		[Fact]
		public void OcspReplyWithTruncatedBasicResponseGivesMalformedResponseCode()
		{
			byte[] basic = new DerSequence(new DerSequence()).GetEncoded();
			byte[] reply = new DerSequence(new DerEnumerated(0),
				new DerTaggedObject(true, 0, new DerSequence(
					new DerObjectIdentifier("1.3.6.1.5.5.7.48.1.1"), new DerOctetString(basic)))).GetEncoded();
			short serverResult = 0;
			Assert.Equal(0x13709, new OcspClient().ProcessReply(reply, ref serverResult));
		}

		[Theory]
		[InlineData(2, 0, false)]
		[InlineData(7, 3, false)]
		[InlineData(2, 0, true)]
		[InlineData(7, 0, true)]
		public void SocketTspClientReadsAReplyThatArrivesInTwoPiecesOrReportsNoReplyWhenCutShort(int FirstPiece, int MoreAfterReply, bool CloseAfterFirst)
		{
			System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			System.Threading.Tasks.Task server = System.Threading.Tasks.Task.Run(() =>
			{
				using (System.Net.Sockets.Socket peer = listener.AcceptSocket())
				{
					byte[] head = ReceiveAll(peer, 4);
					ReceiveAll(peer, head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]);
					byte[] wire = new byte[9 + MoreAfterReply];
					new byte[] { 0, 0, 0, 5, 6, (byte)'b', (byte)'u', (byte)'s', (byte)'y' }.CopyTo(wire, 0);
					peer.NoDelay = true;
					peer.Send(wire, 0, FirstPiece, System.Net.Sockets.SocketFlags.None);
					if (CloseAfterFirst)
						return;
					System.Threading.Thread.Sleep(200);
					peer.Send(wire, FirstPiece, wire.Length - FirstPiece, System.Net.Sockets.SocketFlags.None);
					peer.Poll(-1, System.Net.Sockets.SelectMode.SelectRead);
				}
			});
			SBSocketTSPClient.TElSocketTSPClient client = new SBSocketTSPClient.TElSocketTSPClient(null);
			client.Address = "127.0.0.1";
			client.Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			client.SocketTimeout = 2000;
			client.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			client.RequestFormat = 1;
			System.Threading.Tasks.Task<int> call = System.Threading.Tasks.Task.Run(() =>
			{
				int serverResult, failureInfo;
				byte[] reply;
				return client.Timestamp(new byte[20], out serverResult, out failureInfo, out reply);
			});
			try { Assert.True(call.Wait(10000)); }
			finally { listener.Stop(); }
			client.Socket.Close(true);
			server.Wait();
			Assert.Equal(CloseAfterFirst ? SBTSPCommon.__Global.SB_TSP_ERROR_NO_REPLY : SBTSPCommon.__Global.SB_TSP_ERROR_GENERAL_ERROR, call.Result);
			Assert.Equal(CloseAfterFirst ? "" : "busy", client.ErrorMessage);
		}

		private static byte[] ReceiveAll(System.Net.Sockets.Socket Peer, int Size)
		{
			byte[] buf = new byte[Size];
			for (int n = 0; n < Size; )
				n += Peer.Receive(buf, n, Size - n, System.Net.Sockets.SocketFlags.None);
			return buf;
		}

		private sealed class OcspClient : SBOCSPClient.TElOCSPClient
		{
			public OcspClient() : base(null) { }
			public override bool SupportsLocation(string URI) { return false; }
		}

		private static string AlgorithmOf(Asn1Encodable Id)
		{
			return Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier.GetInstance(Id).Algorithm.Id;
		}

		public static IEnumerable<object[]> LicencedJobs()
		{
			byte[] data = Encoding.ASCII.GetBytes("message");
			byte[] outBuf = new byte[4096];
			int outSize = outBuf.Length;
			TElMemoryCertStorage storage = new TElMemoryCertStorage();
			yield return new object[] { "sign", (Action)(() => new TElMessageSigner().Sign(data, ref outBuf, ref outSize, false)) };
			yield return new object[] { "verify", (Action)(() => new TElMessageVerifier(null).Verify(data, ref outBuf, ref outSize)) };
			yield return new object[] { "encrypt", (Action)(() => new TElMessageEncryptor(null).Encrypt(data, ref outBuf, ref outSize)) };
			yield return new object[] { "decrypt", (Action)(() => new TElMessageDecryptor(null).Decrypt(data, ref outBuf, ref outSize)) };
			yield return new object[] { "compress", (Action)(() => new TElMessageCompressor(null).Compress(data, ref outBuf, ref outSize)) };
			yield return new object[] { "storage", (Action)(() => storage.Add(Leaf(), false)) };
			yield return new object[] { "pkcs12 load", (Action)(() => new SBPKCS12.TElPKCS12Message().LoadFromBuffer(data)) };
			yield return new object[] { "pkcs8 load", (Action)(() => new SBPKCS8.TElPKCS8PrivateKey().LoadFromBuffer(data, 0, data.Length, "")) };
			yield return new object[] { "jks load", (Action)(() => storage.LoadFromBufferJKS(data, "changeit", null)) };
			yield return new object[] { "tsp request", (Action)(() => TspRequest()) };
			yield return new object[] { "crl validation", (Action)(() => new SBCRL.TElCertificateRevocationList(null).Validate(Leaf())) };
		}

		private static void TspRequest()
		{
			SBTSPClient.TElFileTSPClient client = new SBTSPClient.TElFileTSPClient();
			client.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA1;
			client.RequestFormat = 0;
			client.OnTimestampNeeded += (object Sender, System.IO.MemoryStream Input, System.IO.MemoryStream Output, ref TSBBoolean Success) => { };
			int serverResult, failureInfo;
			byte[] reply;
			client.Timestamp(new byte[20], out serverResult, out failureInfo, out reply);
		}

		[Theory]
		[MemberData(nameof(LicencedJobs))]
		public void LicencedJobsRefuseWithoutAKey(string Job, Action Run)
		{
			Assert.Throws<EElLicenseError>(Run);
		}
	}
}
