// The stand-in Access server for this project's tests and tries, written from the clients' protocol
// (003 WebSocketModule, 010 DataPlugin, 001 UpdateHandler). This file hosts it: ws (and wss with a
// self-signed certificate made at start) on /a5/ with subprotocol access5, and the update check page
// /interface/startup.php, bound to 127.0.0.1 only.
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace AccessServer
{
    /// <summary>
    /// A running stand-in server. Tests start it with their own seed on free ports (port 0), talk to it through
    /// the clients, change its State (each change is pushed to the subscribed clients) and dispose it.
    /// </summary>
    public sealed class AccessServerHost : IAsyncDisposable
    {
        private readonly WebApplication app;
        private int stopped;

        private AccessServerHost(WebApplication app, AccessServerState state, X509Certificate2? certificate)
        {
            this.app = app;
            State = state;
            Certificate = certificate;
        }

        public AccessServerState State { get; }

        /// <summary>The port of ws:// and of the update check page.</summary>
        public int Port { get; private set; }

        /// <summary>The port of wss://, 0 when started without TLS.</summary>
        public int TlsPort { get; private set; }

        /// <summary>The self-signed certificate of wss://, null without TLS.</summary>
        public X509Certificate2? Certificate { get; }

        public Uri WebSocketUri => new Uri($"ws://127.0.0.1:{Port}/a5/");

        public Uri? SecureWebSocketUri => TlsPort == 0 ? null : new Uri($"wss://127.0.0.1:{TlsPort}/a5/");

        /// <summary>Starts the server; seed is JSON text or the path of a seed file, port 0 takes a free port.</summary>
        public static AccessServerHost Start(string seed, int port = 0, bool useTls = false, int tlsPort = 0) =>
            StartAsync(seed, port, useTls, tlsPort).GetAwaiter().GetResult();

        public static async Task<AccessServerHost> StartAsync(string seed, int port = 0, bool useTls = false, int tlsPort = 0)
        {
            var state = AccessServerState.Load(seed);
            var certificate = useTls ? CreateCertificate() : null;
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(AccessServerHost).Assembly.GetName().Name,
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders().AddSimpleConsole().SetMinimumLevel(LogLevel.Warning);
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(5));
            builder.WebHost.UseKestrelHttpsConfiguration();
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, port);
                if (certificate != null)
                {
                    kestrel.Listen(IPAddress.Loopback, tlsPort, listen => listen.UseHttps(certificate));
                }
            });
            var app = builder.Build();
            var stopping = app.Lifetime.ApplicationStopping;
            app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
            app.Run(context => HandleAsync(context, state, stopping));
            await app.StartAsync();
            var host = new AccessServerHost(app, state, certificate);
            foreach (var url in app.Urls.Select(u => new Uri(u)))
            {
                if (url.Scheme == Uri.UriSchemeHttps) host.TlsPort = url.Port; else host.Port = url.Port;
            }
            return host;
        }

        public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();

        public async Task StopAsync()
        {
            if (Interlocked.Exchange(ref stopped, 1) == 1)
            {
                return;
            }
            await app.StopAsync();
            await app.DisposeAsync();
            Certificate?.Dispose();
        }

        public async ValueTask DisposeAsync() => await StopAsync();

        private static async Task HandleAsync(HttpContext context, AccessServerState state, CancellationToken stopping)
        {
            var path = context.Request.Path.Value;
            if (path is "/a5/" or "/a5")
            {
                if (!context.WebSockets.IsWebSocketRequest || !context.WebSockets.WebSocketRequestedProtocols.Contains("access5"))
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    return;
                }
                using var socket = await context.WebSockets.AcceptWebSocketAsync("access5");
                using var cancel = CancellationTokenSource.CreateLinkedTokenSource(context.RequestAborted, stopping);
                await new ClientSession(socket, state).RunAsync(cancel.Token);
                return;
            }
            if (path == "/interface/startup.php")
            {
                await UpdatePageAsync(context, state);
                return;
            }
            context.Response.StatusCode = StatusCodes.Status404NotFound;
        }

        /// <summary>
        /// act=get&amp;devtype=ASC_170|ASHT_170 answers the XML the update handler reads:
        /// &lt;startup&gt;&lt;update&gt;&lt;version&gt;V x.y.z&lt;/version&gt;&lt;path&gt;…=file&lt;/path&gt;…; act=download serves a named file.
        /// </summary>
        private static async Task UpdatePageAsync(HttpContext context, AccessServerState state)
        {
            var devType = context.Request.Query["devtype"].ToString();
            JsonObject? update;
            lock (state.Gate)
            {
                update = state.Update(devType) is { } found ? Json.Clone(found) : null;
            }
            if (update == null)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            var files = Json.Objects(update["files"]).ToArray();
            switch (context.Request.Query["act"].ToString())
            {
                case "get":
                    var fileUrl = $"http://{context.Request.Host}/interface/startup.php?act=download&devtype={Uri.EscapeDataString(devType)}&file=";
                    var xml = new XElement("startup", new XElement("update",
                        new XElement("devtype", devType),
                        new XElement("version", Json.Str(update["version"]) ?? string.Empty),
                        files.Select(f => new XElement("path", fileUrl + Uri.EscapeDataString(Json.Str(f["name"]) ?? string.Empty)))));
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    await context.Response.WriteAsync(xml.ToString());
                    break;
                case "download":
                    var file = files.FirstOrDefault(f => Json.Str(f["name"]) == context.Request.Query["file"].ToString());
                    if (file == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        return;
                    }
                    context.Response.ContentType = "application/octet-stream";
                    await context.Response.Body.WriteAsync(Convert.FromBase64String(Json.Str(file["content"]) ?? string.Empty));
                    break;
                default:
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                    break;
            }
        }

        /// <summary>A self-signed server certificate for 127.0.0.1 and localhost (the clients accept any certificate).</summary>
        private static X509Certificate2 CreateCertificate()
        {
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // Re-read from PFX so the key is usable by the TLS stack on every platform.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}
