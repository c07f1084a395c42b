/*
 * Starts the stub Api as a child process on a free loopback port, waits until it answers, then
 * builds a phone against it on a temporary properties file. Tests drive the phone through Run and
 * seed or read server data through Api, which signs in again for each call. Dispose closes the
 * phone first, then kills the server and deletes the properties file. Test parallelism is turned
 * off for the assembly, since RunWithDecimalComma sets a process-wide default culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The server started as the README starts it, on a free loopback port, and a phone running the
    /// app against it with a fresh properties file.
    /// </summary>
    public sealed class Session : IDisposable
    {
        readonly Process server;
        readonly HttpClient http = new HttpClient();
        Phone.Phone phone;
        public string Url { get; }
        public string Properties { get; } = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid() + ".json");

        public Session()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // server can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            // Walks up from the test output folder to the first folder that contains
            // stubs/Api/Api.csproj.
            var root = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "Api", "Api.csproj"))) root = root.Parent;
            // The configuration is the output folder's grandparent name, so for
            // …/bin/Release/<target>/ this gives Release, and --no-build runs the build made with
            // the same configuration.
            var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;
            var start = new ProcessStartInfo("dotnet", $"run --project \"{Path.Combine(root.FullName, "stubs", "Api")}\" --no-build -c {configuration} -- --urls {Url.TrimEnd('/')}")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.Environment["Logging__LogLevel__Default"] = "Warning";
            server = Process.Start(start);
            var log = new StringBuilder();
            // Output and error events can arrive on different threads, so the log is locked; it is
            // shown only if the server never starts.
            server.OutputDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            server.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            // Polls every 100 ms; a 401 from api/Vehicles without a token shows the server is
            // listening. Connection failures are retried for 60 seconds, after which the collected
            // log is thrown.
            for (var watch = Stopwatch.StartNew(); ; Thread.Sleep(100))
            {
                try { if (http.GetAsync(Url + "api/Vehicles").Result.StatusCode == HttpStatusCode.Unauthorized) break; }
                catch (AggregateException) when (watch.Elapsed < TimeSpan.FromSeconds(60)) { }
                catch (AggregateException) { lock (log) throw new Exception("the server did not start: " + log); }
            }
            phone = new Phone.Phone(Url, Properties);
            Started = phone.Output();
        }

        /// <summary>What the phone printed while it started.</summary>
        public string Started { get; private set; }

        /// <summary>Runs the commands; nothing may crash.</summary>
        public string Run(params string[] lines)
        {
            // Commands run one after another and their outputs are joined, so a crash in any of
            // them fails the assertion.
            var output = string.Concat(lines.Select(phone.Run));
            Assert.DoesNotContain("CRASH", output);
            Assert.DoesNotContain("still busy", output);
            return output;
        }

        /// <summary>Runs the commands on a phone whose culture writes numbers with a decimal comma.</summary>
        public string RunWithDecimalComma(params string[] lines)
        {
            // The current culture is cloned because it may be read-only; the default is reset to
            // null in the finally block even if an assertion fails.
            var comma = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.DefaultThreadCurrentCulture = comma;
            try { return Run(lines); }
            finally { CultureInfo.DefaultThreadCurrentCulture = null; }
        }

        /// <summary>The phone is switched off and on again with the same properties file.</summary>
        public void Restart()
        {
            phone.Dispose();
            phone = new Phone.Phone(Url, Properties);
            Started = phone.Output();
        }

        /// <summary>Signs in; a first sign-in accepts the agreement.</summary>
        public string SignIn(string user = "admin", string password = "admin123")
        {
            var output = Run("type UserNm_Entry " + user, "type Password_Entry " + password, "tap SignIn_Button", "screen");
            // The agreement page appears only while the properties file holds no current
            // agreement, so it is accepted only when shown.
            return output.Contains("PAGE AgreementPage") ? output + Run("tap Agree_Button") : output;
        }

        /// <summary>After sign-in: the vehicle with this QR code is scanned as today's vehicle.</summary>
        public string SelectVehicle(string qr) => Run("answer Yes", "scan " + qr);

        /// <summary>
        /// One command per inspection item, turning each item's switch on.
        /// </summary>
        public static readonly string[] PassAll = new[] { "Luces", "Gomas", "Aros", "Enganche", "Bocina", "Frenos", "FrenoMano", "Whiper", "Steering", "Emergencias", "Retrovisores" }
            .Select(item => $"toggle {item}_Switch on").ToArray();

        /// <summary>A call to the server as the given account (admin unless said).</summary>
        public JsonNode Api(HttpMethod method, string path, object body = null, string user = "admin", string password = "admin123")
        {
            // A password-grant token is fetched for every call, so the user and password may
            // differ from call to call.
            var token = JsonNode.Parse(http.PostAsync(Url + "token", new FormUrlEncodedContent(new[]
            {
                KeyValuePair.Create("username", user), KeyValuePair.Create("password", password), KeyValuePair.Create("grant_type", "password"),
            })).Result.Content.ReadAsStringAsync().Result)["access_token"].ToString();
            var request = new HttpRequestMessage(method, Url + path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
            var text = http.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
            // An empty response body gives null instead of a parse error.
            return text == "" ? null : JsonNode.Parse(text);
        }

        public JsonNode Get(string path) => Api(HttpMethod.Get, path);

        public JsonNode Post(string path, object body) => Api(HttpMethod.Post, path, body);

        /// <summary>
        /// Each read makes two requests: one for a token and one for the user info.
        /// </summary>
        public string AdminId => Get("api/account/userinfo")["Id"].ToString();

        public void Dispose()
        {
            phone.Dispose();
            // Kill(true) ends the whole process tree, including the app started by dotnet run;
            // waiting for exit makes sure it has stopped before the file is deleted.
            server.Kill(true);
            server.WaitForExit();
            File.Delete(Properties);
        }
    }
}
