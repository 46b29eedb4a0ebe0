/*
 * Tests the update and SIP log rotation services from ICommonsServiceFactory. Update checks run
 * against an AccessServerHost seeded by StartServerAsync, and CheckAsync turns
 * UpdateCheckCompleted into a task. ThroughProxyAsync swaps HttpClient.DefaultProxy for
 * LoopbackPort80Proxy around each call, so requests to loopback port 80 reach the server's actual
 * port. It restores the old proxy afterwards and gives each awaited task 30 s. The rotation test
 * works on back-dated files in its own temporary folder.
 */
namespace Tallavel.Access.Tests.ClientShared
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text.Json.Nodes;
    using System.Threading.Tasks;
    using AccessServer;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using Tallavel.Access.ClientShared;
    using Tallavel.Access.ClientShared.Services;
    using Tallavel.Access.ClientShared.Services.ApplicationUpdateService;
    using Tallavel.Access.DomainLogic;
    using Tallavel.Access.Utilities;
    using Xunit;

    /// <summary>
    /// The services of 002 that run without WPF, from ICommonsServiceFactory of a kernel composed as the
    /// desk client does. The update check asks http://&lt;server&gt;/ on port 80; the tests reach the
    /// stand-in server on its free port through the HTTP proxy every HttpClient honours.
    /// </summary>
    public class ClientSharedServiceTests
    {
        private readonly ICommonsServiceFactory services_;

        public ClientSharedServiceTests()
        {
            // LoadExtensions = false keeps Ninject from scanning for extension modules, so the
            // kernel holds only the modules loaded below.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new FuncModule());
            kernel.Load(new ClientSharedNinjectModule());
            kernel.Load(new DomainLogicNinjectModule());
            services_ = kernel.Get<ICommonsServiceFactory>();
        }

        [Fact]
        public async Task UpdateOfferedIsDownloadedOnApply()
        {
            // A unique file name keeps the downloaded file apart from others in the shared temp
            // folder.
            var file = $"client-{Guid.NewGuid():N}.txt";
            await using var server = await StartServerAsync("V 99.1.0", file);
            var service = services_.CreateApplicationUpdateService();

            var result = await CheckAsync(service, server.Port);

            Assert.True(result.UpdateAvailable);
            Assert.False(result.HasFailed);
            // The seeded "V 99.1.0" is expected as the four-part Version 99.1.0.0.
            Assert.Equal(new Version(99, 1, 0, 0), service.AvailableVersion);

            var shutdown = new TaskCompletionSource<bool>();
            service.ShutdownRequested += (s, e) => shutdown.TrySetResult(true);
            // ApplyUpdate is expected to download the file and then raise ShutdownRequested, which
            // completes the awaited task.
            await ThroughProxyAsync(server.Port, () => { service.ApplyUpdate(); return shutdown.Task; });
            var downloaded = Path.Combine(Path.GetTempPath(), file);
            Assert.Equal("installer", File.ReadAllText(downloaded));
            File.Delete(downloaded);
        }

        [Fact]
        public async Task InstalledVersionOffersNoUpdate()
        {
            await using var server = await StartServerAsync("V " + Utils.GetApplicationVersion(true), "client.msi");

            var result = await CheckAsync(services_.CreateApplicationUpdateService(), server.Port);

            Assert.False(result.UpdateAvailable);
            Assert.False(result.HasFailed);
        }

        [Fact]
        public async Task UnreachableServerFailsTheCheck()
        {
            // Binding port 0 and stopping the listener leaves a loopback port with nothing on it.
            // The check must then report failure and offer no update.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var result = await CheckAsync(services_.CreateApplicationUpdateService(), closedPort);

            Assert.True(result.HasFailed);
            Assert.False(result.UpdateAvailable);
        }

        [Fact]
        public void RotationDeletesLogsOlderThanTheRetention()
        {
            var folder = Directory.CreateTempSubdirectory("siplog").FullName;
            string Log(string name, int daysOld)
            {
                var path = Path.Combine(folder, name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "log");
                // The back-dated write time is what makes a file old. With a first Init argument
                // of 7, a 2-day-old file stays and 10-day-old ones go.
                File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
                return path;
            }

            var recent = Log("recent.log", 2);
            var old = Log("old.log", 10);
            var oldInSession = Log(Path.Combine("session", "old.log"), 10);
            var rotation = services_.CreateSipLogRotateService();
            rotation.Init(7, folder);
            rotation.Rotate();

            Assert.True(File.Exists(recent));
            Assert.False(File.Exists(old));
            // The session subfolder goes as a whole once its only file is removed.
            Assert.False(Directory.Exists(Path.GetDirectoryName(oldInSession)));
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Seeds only ASHT_170, with one file whose base64 content is the UTF-8 bytes of
        /// "installer".
        /// </summary>
        private static Task<AccessServerHost> StartServerAsync(string version, string file) =>
            AccessServerHost.StartAsync(new JsonObject
            {
                ["updates"] = new JsonObject
                {
                    ["ASHT_170"] = new JsonObject
                    {
                        ["version"] = version,
                        ["files"] = new JsonArray(new JsonObject { ["name"] = file, ["content"] = Convert.ToBase64String("installer"u8.ToArray()) })
                    }
                }
            }.ToJsonString());

        private static async Task<UpdateCheckCompletedEventArgs> CheckAsync(IApplicationUpdateService service, int port)
        {
            var completed = new TaskCompletionSource<UpdateCheckCompletedEventArgs>();
            service.UpdateCheckCompleted += (s, e) => completed.TrySetResult(e);
            await ThroughProxyAsync(port, () => { service.CheckForUpdate(IPAddress.Loopback); return completed.Task; });
            // Reading Result does not block here, because ThroughProxyAsync has already asserted
            // that this task finished.
            return completed.Task.Result;
        }

        /// <summary>Runs the client's requests to http://127.0.0.1/ (port 80) through the stand-in on its port.</summary>
        private static async Task ThroughProxyAsync(int port, Func<Task> run)
        {
            var previous = HttpClient.DefaultProxy;
            HttpClient.DefaultProxy = new LoopbackPort80Proxy(port);
            try
            {
                var task = run();
                // If the 30 s delay wins the race, Assert.Same fails instead of leaving the test
                // hanging.
                Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(30))));
            }
            finally
            {
                HttpClient.DefaultProxy = previous;
            }
        }

        private sealed class LoopbackPort80Proxy : IWebProxy
        {
            private readonly Uri proxy_;

            public LoopbackPort80Proxy(int port) => proxy_ = new Uri($"http://127.0.0.1:{port}/");

            public ICredentials Credentials { get; set; }

            public Uri GetProxy(Uri destination) => proxy_;

            /// <summary>
            /// A loopback request on port 80 goes through the proxy; one on any other port, or to
            /// another host, is bypassed.
            /// </summary>
            public bool IsBypassed(Uri host) => !(host.IsLoopback && host.Port == 80);
        }
    }
}
