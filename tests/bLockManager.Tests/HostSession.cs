using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using bLockManager.Services;
using Xunit;

namespace bLockManager.Tests
{
    /// <summary>
    /// The app as a user runs it: the host started in its own process with its own HOME, driven
    /// through its text screen.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        public static readonly string RepositoryRoot = FindRepositoryRoot();
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private int read;

        public HostSession(string invitationFile = null, string home = null, string bleLocks = null, bool tablet = false)
        {
            Home = home ?? Directory.CreateTempSubdirectory("blockmanager-home-").FullName;
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            // The host runs from its own build output, where its dependencies are.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            start.ArgumentList.Add(Path.Combine(RepositoryRoot, "stubs", "Host", "bin", configuration, "net10.0", "bLockManager.Host.dll"));
            if (invitationFile != null)
                start.ArgumentList.Add(invitationFile);
            start.Environment["HOME"] = Home;
            start.Environment.Remove("XDG_DATA_HOME");
            start.Environment.Remove("XDG_DOCUMENTS_DIR");
            start.Environment["BLE_LOCKS"] = bleLocks ?? Path.Combine(RepositoryRoot, "stubs", "Plugin.BluetoothLE", "locks.json");
            if (tablet)
                (start.Environment["DEVICE_IDIOM"], start.Environment["DEVICE_PLATFORM"]) = ("Tablet", "iOS");
            process = Process.Start(start);
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Screen = NextScreen();
        }

        public string Home { get; }

        /// <summary>
        /// The last screen the host printed.
        /// </summary>
        public string Screen { get; private set; }

        /// <summary>
        /// Types one line and returns the screen printed after it.
        /// </summary>
        public string Type(string line)
        {
            process.StandardInput.WriteLine(line);
            return Screen = NextScreen();
        }

        /// <summary>
        /// Taps the element whose line contains the text.
        /// </summary>
        public string Tap(string text) => Type(Number(text));

        /// <summary>
        /// Types a value into the element whose line contains the text (an entry, search bar or
        /// picker).
        /// </summary>
        public string Enter(string text, string value) => Type($"{Number(text)} {value}");

        /// <summary>
        /// Refreshes the screen until it contains the text.
        /// </summary>
        public string WaitFor(string text, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!Screen.Contains(text) && DateTime.Now < end)
                Type("");
            Assert.Contains(text, Screen);
            return Screen;
        }

        private string Number(string text)
        {
            var match = Screen.Split('\n').Select(l => Regex.Match(l, @"^\s*(\d+)  (.*)$")).FirstOrDefault(m => m.Success && m.Groups[2].Value.Contains(text));
            Assert.True(match != null, $"No element '{text}' on the screen:\n{Screen}");
            return match.Groups[1].Value;
        }

        private string NextScreen()
        {
            var end = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < end)
            {
                lock (output)
                {
                    var prompt = output.ToString().IndexOf("\n>", read, StringComparison.Ordinal);
                    if (prompt >= 0)
                    {
                        var screen = output.ToString(read, prompt + 1 - read);
                        read = prompt + 2;
                        return screen;
                    }
                }
                if (process.HasExited)
                {
                    // Reads the output only once the host's last lines are in.
                    process.WaitForExit();
                    lock (output)
                        Assert.Fail($"The host ended:\n{output}");
                }
                Thread.Sleep(20);
            }
            lock (output)
                throw new TimeoutException($"No screen from the host:\n{output}");
        }

        /// <summary>
        /// An invitation file as the app imports it: data.json in a zip, scrambled with the app's
        /// own DataObfuscator.
        /// </summary>
        public static string WriteInvitation(string name, string baseUrl)
        {
            using var zipped = new MemoryStream();
            using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
            using (var data = new StreamWriter(zip.CreateEntry("data.json").Open()))
                data.Write($"{{\"guid\":\"5b0f3c2e-8d1a-4f6b-9c3e-2a7d4e1f6b90\",\"name\":\"{name}\",\"apiUrl\":\"{baseUrl}/api\",\"apiRev\":\"0.1\",\"hubsUrl\":\"{baseUrl}/hubs\",\"organisationName\":\"{name}\"}}");
            var path = Path.Combine(Directory.CreateTempSubdirectory("blockmanager-invite-").FullName, "test.invite");
            File.WriteAllBytes(path, new DataObfuscator().Obfuscate(zipped.ToArray(), new byte[] { 7, 42, 99 }));
            return path;
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(5000))
                    process.Kill();
            }
            process.Dispose();
        }

        private static string FindRepositoryRoot()
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "bLockManager.sln")))
                directory = directory.Parent;
            return directory.FullName;
        }
    }
}
