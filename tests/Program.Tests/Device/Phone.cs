using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;

namespace Program.Tests.Droid
{
    /// <summary>Runs the app as ./start does: the server stand-in (once per test run, on a free port) and a phone fed with commands.</summary>
    static class Phone
    {
        internal static readonly string root = Root();
        static readonly string configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
        static readonly Lazy<string> server = new Lazy<string>(() => StartServer());
        static readonly ConcurrentQueue<string> console = new ConcurrentQueue<string>();

        static string Root()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "Program.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        static string Program(string name) => Path.Combine(root, "stubs", name, "bin", configuration, "net10.0", name + ".dll");

        public static string Url => server.Value;

        /// <summary>What the server stand-in printed on its console so far (it prints there what the real server e-mails).</summary>
        public static string ServerConsole => string.Join("\n", console);

        static readonly ConcurrentDictionary<string, Process> servers = new ConcurrentDictionary<string, Process>();

        /// <summary>Starts a server stand-in on <paramref name="port"/> (default: a free one), on the data file <paramref name="data"/>
        /// (default: its own) and the state file <paramref name="state"/> (default: a new one), and returns its address.</summary>
        public static string StartServer(string data = null, string state = null, int port = 0)
        {
            if (port == 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
            }
            var start = new ProcessStartInfo("dotnet", "\"" + Program("Server") + "\"") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = root };
            start.Environment["SERVER_PORT"] = port.ToString();
            start.Environment["SERVER_STATE"] = state ?? Path.Combine(NewStorage(), "serverstate.json");
            if (data != null) start.Environment["SERVER_DATA"] = data;
            var process = Process.Start(start);
            servers["http://127.0.0.1:" + port] = process;
            process.OutputDataReceived += (s, e) => { if (e.Data != null) console.Enqueue(e.Data); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { try { process.Kill(true); } catch { } };
            for (int i = 0; i < 300; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return "http://127.0.0.1:" + port; }
                catch (SocketException) { Thread.Sleep(100); }
            }
            throw new TimeoutException("the server stand-in did not start");
        }

        /// <summary>Stops the server stand-in at <paramref name="url"/>; its state file stays.</summary>
        public static void StopServer(string url)
        {
            servers.TryRemove(url, out Process process);
            process.Kill(true);
            process.WaitForExit();
        }

        /// <summary>A fresh storage folder: the phone as it comes out of the box.</summary>
        public static string NewStorage() => Directory.CreateTempSubdirectory().FullName;

        /// <summary>Commands that take a new phone through the first-run settings and register <paramref name="email"/>, which signs it in.</summary>
        public static string Register(string email, string password = "Secreto1$") =>
            "toggle cbRead\ntap btNext\ntap btPageRegister\ntype eName Ana\ntype eSurnames Ruiz\ntype ePhone 600111222\ntype eEmail " + email +
            "\npick pkQuestion 0\ntype eQuestion Madrid\ntype ePassword " + password + "\ntype eRepassword " + password + "\ntoggle sCheckLOPD\ntap tiRegister\nanswer Aceptar\n";

        /// <summary>The messages the WebManager stand-in received from <paramref name="user"/>, one a line.</summary>
        public static string ManagerLog(string user)
        {
            using (var http = new HttpClient())
                return string.Join("\n", JsonNode.Parse(http.GetStringAsync(Url + "/webmanager/manager_webapi.php").Result).AsArray()
                    .Where(l => (string)l["user"] == user).Select(l => (string)l["message"]));
        }

        /// <summary>Runs the phone on <paramref name="storage"/> with one command a line and returns what its screen printed.</summary>
        public static string Run(string storage, string commands, params (string name, string value)[] settings) => RunOn(Url, storage, commands, settings);

        /// <summary>As Run, against the server stand-in at <paramref name="url"/>.</summary>
        public static string RunOn(string url, string storage, string commands, params (string name, string value)[] settings)
        {
            var start = new ProcessStartInfo("dotnet", "\"" + Program("Device") + "\"") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["DEVICE_STORAGE"] = storage;
            start.Environment["TALSARO_SERVER_URL"] = url + "/licence/";
            start.Environment["TALSARO_SERVER_TESTING_URL"] = url + "/licencetest/";
            start.Environment["WEBMANAGER_URL"] = url + "/webmanager/manager_webapi.php";
            start.Environment["OPENWEATHER_URL"] = url + "/openweather/weather";
            start.Environment["GOOGLE_MAPS_URL"] = url + "/google/";
            start.Environment["BETA_URL"] = url + "/beta/";
            foreach (var (name, value) in settings) start.Environment[name] = value;
            using (var device = Process.Start(start))
            {
                device.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
                device.StandardInput.Close();
                _ = device.StandardError.ReadToEndAsync();
                string screen = device.StandardOutput.ReadToEnd();
                if (!device.WaitForExit(180_000)) device.Kill(true);
                return screen;
            }
        }
    }
}
