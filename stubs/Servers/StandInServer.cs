// Stand-in for the remote hosts the code names (passport, wallet API, analytics services): one local server and HTTP proxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs.Servers
{
    /// <summary>
    /// Listens on 127.0.0.1 as an HTTP proxy: CONNECT tunnels reach the in-process Kestrel over TLS (with a
    /// certificate made at start for the stood-in host names), absolute-URL requests reach it over plain HTTP.
    /// Kestrel routes each request by host name to the IStandInService implementations of this assembly.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly TcpListener _proxy;
        private readonly WebApplication _app;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly Dictionary<string, IStandInService> _services = new Dictionary<string, IStandInService>(StringComparer.OrdinalIgnoreCase);
        private int _httpPort, _httpsPort;

        /// <summary>The wallet's accounts, history, shops and payments, kept in memory.</summary>
        public Wallet Wallet { get; } = new Wallet();

        public X509Certificate2 Certificate { get; }

        public int Port { get; }

        public T GetService<T>() where T : IStandInService
        {
            return _services.Values.OfType<T>().FirstOrDefault();
        }

        private StandInServer()
        {
            foreach (var type in typeof(StandInServer).Assembly.GetTypes().Where(t => typeof(IStandInService).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            {
                var ctor = type.GetConstructor(new[] { typeof(StandInServer) });
                var service = (IStandInService)(ctor != null ? ctor.Invoke(new object[] { this }) : Activator.CreateInstance(type));
                foreach (var host in service.Hosts)
                    _services[host] = service;
            }
            Certificate = MakeCertificate(_services.Keys);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k =>
            {
                k.Listen(IPAddress.Loopback, 0);
                k.Listen(IPAddress.Loopback, 0, o => o.UseHttps(Certificate));
            });
            _app = builder.Build();
            _app.Run(Route);
            _app.StartAsync().GetAwaiter().GetResult();
            var ports = _app.Urls.Select(u => new Uri(u)).ToList();
            _httpPort = ports.First(u => u.Scheme == "http").Port;
            _httpsPort = ports.First(u => u.Scheme == "https").Port;

            _proxy = new TcpListener(IPAddress.Loopback, 0);
            _proxy.Start();
            Port = ((IPEndPoint)_proxy.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public static StandInServer Start()
        {
            return new StandInServer();
        }

        private static readonly Lazy<StandInServer> _shared = new Lazy<StandInServer>(() =>
        {
            var server = Start();
            server.UseAsProxy();
            return server;
        });

        /// <summary>
        /// One server for the whole process, already set as its proxy: tests of several parts share it, as the
        /// process-wide proxy setting can point at one server only.
        /// </summary>
        public static StandInServer Shared
        {
            get { return _shared.Value; }
        }

        /// <summary>
        /// Points this process at the server: the default proxies of WebRequest and HttpClient, and trust in its one certificate.
        /// </summary>
        public void UseAsProxy()
        {
            var proxy = new WebProxy("http://127.0.0.1:" + Port);
            WebRequest.DefaultWebProxy = proxy;
            HttpClient.DefaultProxy = proxy;
            var thumbprint = Certificate.Thumbprint;
            ServicePointManager.ServerCertificateValidationCallback =
                (sender, cert, chain, errors) => errors == SslPolicyErrors.None || (cert != null && new X509Certificate2(cert).Thumbprint == thumbprint);
        }

        private async Task Route(HttpContext context)
        {
            IStandInService service;
            if (_services.TryGetValue(context.Request.Host.Host, out service))
            {
                await service.HandleAsync(context);
                return;
            }
            context.Response.StatusCode = 404;
        }

        private static X509Certificate2 MakeCertificate(IEnumerable<string> hosts)
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=Stand-in server", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var names = new SubjectAlternativeNameBuilder();
                names.AddDnsName("localhost");
                foreach (var host in hosts)
                    names.AddDnsName(host);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using (var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
            }
        }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _proxy.AcceptTcpClientAsync(_stop.Token);
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Tunnel(client));
            }
        }

        /// <summary>
        /// CONNECT: answers 200 and pipes the tunnel to Kestrel's TLS port; anything else (absolute URLs) is piped to its plain port.
        /// </summary>
        private async Task Tunnel(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var inbound = client.GetStream();
                    var head = new List<byte>();
                    var one = new byte[1];
                    while (!EndsWith(head, "\r\n\r\n"))
                    {
                        if (await inbound.ReadAsync(one, 0, 1) == 0)
                            return;
                        head.Add(one[0]);
                    }
                    var isConnect = Encoding.ASCII.GetString(head.ToArray()).StartsWith("CONNECT ", StringComparison.OrdinalIgnoreCase);
                    using (var target = new TcpClient())
                    {
                        await target.ConnectAsync(IPAddress.Loopback, isConnect ? _httpsPort : _httpPort);
                        var outbound = target.GetStream();
                        if (isConnect)
                        {
                            var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                            await inbound.WriteAsync(ok, 0, ok.Length);
                        }
                        else
                        {
                            await outbound.WriteAsync(head.ToArray(), 0, head.Count);
                        }
                        var up = inbound.CopyToAsync(outbound, _stop.Token);
                        var down = outbound.CopyToAsync(inbound, _stop.Token);
                        await Task.WhenAny(up, down);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private static bool EndsWith(List<byte> bytes, string text)
        {
            if (bytes.Count < text.Length)
                return false;
            for (int i = 0; i < text.Length; i++)
                if (bytes[bytes.Count - text.Length + i] != text[i])
                    return false;
            return true;
        }

        public void Dispose()
        {
            _stop.Cancel();
            _proxy.Stop();
            // Stopped off the caller's thread: a UI thread's context would wait on itself.
            Task.Run(async () => { await _app.StopAsync(); await _app.DisposeAsync(); }).GetAwaiter().GetResult();
        }
    }
}
