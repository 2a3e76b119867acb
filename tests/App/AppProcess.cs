using System.Diagnostics;
using System.Text;

namespace Tests.App
{
    /// <summary>The built app, started as the README says (its own HOME), driven through the window server's commands.</summary>
    public sealed class AppProcess : IDisposable
    {
        private readonly Process _process;
        private readonly StringBuilder _output = new StringBuilder();

        /// <summary>User settings of a trial licence, as the wizard saves it: the trial starts with the app.</summary>
        public const string Trial = "{\"license\":{\"LicenseType\":\"Trial\"}}";

        /// <param name="userSettings">The user settings (JSON) written to the data folder before the start.</param>
        public AppProcess(string home = null, string userSettings = null, params (string Name, string Value)[] environment)
        {
            // A fresh home folder by default, so the app starts with no settings and no licence.
            Home = home ?? Directory.CreateTempSubdirectory("home").FullName;
            // The settings are written before the start, so the app reads them at its first start.
            if (userSettings != null)
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(DataDir).FullName, "UserSettings.json"), userSettings);
            var info = new ProcessStartInfo("dotnet", Path.Combine(BundleDir, "Contents", "MacOS", "ManicTimeTracker.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["HOME"] = Home;
            // MyDocuments follows this variable, so the trial record also stays inside this home.
            info.Environment["XDG_DOCUMENTS_DIR"] = Home;
            // Entries given by the caller come last, so they can replace HOME or the documents
            // folder.
            foreach (var (name, value) in environment)
                info.Environment[name] = value;
            _process = Process.Start(info);
            // Lines arrive on another thread while Output is read, hence the lock.
            _process.OutputDataReceived += (_, e) =>
            {
                lock (_output)
                    _output.AppendLine(e.Data);
            };
            // The handler is attached first, so no line is missed.
            _process.BeginOutputReadLine();
        }

        public static string BundleDir
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // The folder above the output folder names the configuration (bin/Debug/net8.0
                // gives Debug), so the tests run the app built the same way.
                var configuration = dir.Parent.Name;
                // Without a ManicTime.sln above, dir becomes null and this throws.
                while (!File.Exists(Path.Combine(dir.FullName, "ManicTime.sln")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "002_ManicTime", "src", "Mac", "bin", configuration, "ManicTimeTracker.app");
            }
        }

        public string Home { get; }

        public string DataDir => Path.Combine(Home, "Library", "Application Support", "ManicTime");

        public string Output
        {
            get
            {
                lock (_output)
                    return _output.ToString();
            }
        }

        public void Send(string command) => _process.StandardInput.WriteLine(command);

        /// <summary>Waits until the output holds the text (after the given output position) and returns the position after it.</summary>
        public int WaitFor(string text, int from = 0, int seconds = 30)
        {
            var stopwatch = Stopwatch.StartNew();
            while (stopwatch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                var index = Output.IndexOf(text, from, StringComparison.Ordinal);
                if (index >= 0)
                    return index + text.Length;
                // An ended app writes nothing more, so the wait stops early and still throws with
                // the output.
                if (_process.HasExited)
                    break;
                Thread.Sleep(100);
            }
            throw new TimeoutException($"'{text}' did not appear. Output:{Environment.NewLine}{Output}");
        }

        public int WaitForExit(int seconds = 30)
        {
            Assert.True(_process.WaitForExit(seconds * 1000), "The app did not end. Output:" + Environment.NewLine + Output);
            return _process.ExitCode;
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                // Kills the whole process tree, not only the dotnet host.
                _process.Kill(true);
                _process.WaitForExit();
            }
            _process.Dispose();
        }
    }
}
