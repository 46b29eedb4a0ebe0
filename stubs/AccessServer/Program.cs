// The stand-in Access server for this project's tests and tries, written from the clients' protocol.
// The program: dotnet run --project stubs/AccessServer -- --seed <file> [--port <n>] [--tls-port <n>]
// serves ws://127.0.0.1:<port>/a5/ (default 3122), wss://127.0.0.1:<tls-port>/a5/ (default port + 1)
// and the update check page http://127.0.0.1:<port>/interface/startup.php, until Ctrl+C.
using System;
using System.Threading.Tasks;

namespace AccessServer
{
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            string? seed = null;
            var port = 3122;
            int? tlsPort = null;
            for (var i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--seed": seed = args[i + 1]; break;
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--tls-port": tlsPort = int.Parse(args[i + 1]); break;
                    default: seed = null; i = args.Length; break;
                }
            }
            if (seed == null)
            {
                Console.Error.WriteLine("usage: AccessServer --seed <file> [--port <n>] [--tls-port <n>]");
                return 2;
            }
            await using var host = await AccessServerHost.StartAsync(seed, port, true, tlsPort ?? (port == 0 ? 0 : port + 1));
            Console.WriteLine($"Access stand-in server: {host.WebSocketUri} and {host.SecureWebSocketUri} (subprotocol access5), "
                              + $"update check http://127.0.0.1:{host.Port}/interface/startup.php");
            await host.WaitForShutdownAsync();
            return 0;
        }
    }
}
