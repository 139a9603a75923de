using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace BriteNex.Tests
{
    /// <summary>
    /// The loopback replacement of the web APIs (stubs/servers) on a data folder, with BRITENEX_HOSTS
    /// pointing the program's hosts at it, as the README's start command does.
    /// </summary>
    sealed class LoopbackServers : IDisposable
    {
        public static readonly string[] Hosts = { "api.jalsavex.fr", "cdn.jalsavex.fr", "api.videocatalog.example", "api.movienight.example",
            "api.invitations.example", "api.theaterapp.example", "graph.facebook.com", "www.facebook.com", "m.facebook.com", "media.example" };

        public static string RepoRoot([CallerFilePath] string file = "") => Path.GetDirectoryName(Path.GetDirectoryName(file));

        // The native stand-ins read the process environment, which Environment.SetEnvironmentVariable does not change here.
        [DllImport("libc")] static extern int setenv(string name, string value, int overwrite);

        static void SetHosts(string value)
        {
            Environment.SetEnvironmentVariable("BRITENEX_HOSTS", value);
            setenv("BRITENEX_HOSTS", value ?? "", 1);
        }

        readonly Process _process;
        public readonly string Address;

        public LoopbackServers(string dataFolder = null)
        {
            string servers = Path.Combine(AppContext.BaseDirectory, "Servers.dll");
            var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            foreach (var arg in new[] { servers, "--data", dataFolder ?? Path.Combine(RepoRoot(), "example", "data"), "--port", "0" })
                info.ArgumentList.Add(arg);
            _process = Process.Start(info);
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("Servers listening on ")) { }
            Address = line.Split(' ')[3].Replace("http://", "");
            // The servers log each request; the log is read on so that a full pipe never stalls them.
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            SetHosts(string.Join(",", Hosts.Select(h => h + "=" + Address)));
        }

        /// <summary>A request to one of the replaced hosts, as the tests' own admin calls make them.</summary>
        public string Send(HttpMethod method, string host, string pathAndQuery)
        {
            using (var client = new HttpClient())
            {
                var request = new HttpRequestMessage(method, "http://" + Address + pathAndQuery);
                request.Headers.Host = host;
                return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            }
        }

        public void Dispose()
        {
            SetHosts(null);
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
