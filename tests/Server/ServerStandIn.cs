using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Tests.Server
{
    /// <summary>The server stand-in as the README starts it, on a free port of 127.0.0.1, with its own data folder and config.json.</summary>
    public sealed class ServerStandIn : IDisposable
    {
        /// <summary>
        /// Shared by the tests: ServerTests rewrites the version, and the 10-minute client setting
        /// and the DeviceNotFound message are asserted elsewhere.
        /// </summary>
        public const string Config = """
            {
              "users": [{"userName": "alice", "password": "secret", "email": "alice@example.com", "displayName": "Alice"}],
              "clientSettings": {"tracking": {"awayWhenInactiveFor": 10}},
              "tagCombinationLists": [{"name": "Projects", "tagCombinations": [{"tags": "Project A, Design"}, {"tags": "Project B"}]}],
              "latestVersions": {"ManicTime/Client/Mac": "2099.1"},
              "errorCodes": {"DeviceNotFound": {"message": "Configure the server again.", "helpUrl": null}}
            }
            """;

        private readonly Process _process;

        public ServerStandIn()
        {
            DataDir = Directory.CreateTempSubdirectory("server").FullName;
            File.WriteAllText(Path.Combine(DataDir, "config.json"), Config);
            Url = $"http://127.0.0.1:{FreePort()}";
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // The test output sits in bin/<configuration>/<framework>, so the parent folder's name
            // is the build configuration, reused to find the server's build.
            var configuration = dir.Parent.Name;
            // Walks up to the folder that holds the solution file.
            while (!File.Exists(Path.Combine(dir.FullName, "ManicTime.sln")))
                dir = dir.Parent;
            var server = Path.Combine(dir.FullName, "stubs", "Server", "bin", configuration, "net10.0", "StubServer.dll");
            _process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" {new Uri(Url).Port} \"{DataDir}\"") { RedirectStandardOutput = true, UseShellExecute = false });
            // Blocks on the first output line, so the tests do not connect before the server has
            // started.
            Assert.Contains("Server stand-in on", _process.StandardOutput.ReadLine());
        }

        public string Url { get; }

        public string DataDir { get; }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is released again before
            // returning.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes; waiting for the exit frees the port for the
            // next test.
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
