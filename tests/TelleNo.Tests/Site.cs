using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Starts the stand-ins and the site the way the README does (start.sh), once for the test run,
    /// and stops them afterwards.
    /// </summary>
    public class Site : IDisposable
    {
        public const string Url = "http://localhost:8080/";
        public static readonly string Root = FindRoot();

        public Site()
        {
            Run("start.sh --no-build");
        }

        public void Dispose()
        {
            Run("start.sh stop");
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "start.sh")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public static string Run(string command)
        {
            var info = new ProcessStartInfo("bash", command)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(command + " failed: " + output);
                return output;
            }
        }

        /// <summary>
        /// A visitor with a browser's cookie jar.
        /// </summary>
        public static Visitor NewVisitor(string url = Url)
        {
            return new Visitor(url);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }

    public class Visitor
    {
        readonly HttpClient client;

        public Visitor(string url)
        {
            client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() })
            {
                BaseAddress = new Uri(url),
                Timeout = TimeSpan.FromMinutes(3)
            };
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(body is string ? (string)body : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return client.SendAsync(request).Result;
        }

        /// <summary>
        /// The JSON answer of a call that must succeed.
        /// </summary>
        public JToken Call(HttpMethod method, string path, object body = null)
        {
            var response = Send(method, path, body);
            string text = response.Content.ReadAsStringAsync().Result;
            Assert.True(response.IsSuccessStatusCode, path + " answered " + (int)response.StatusCode + ": " + text);
            return text.Length == 0 ? null : JToken.Parse(text);
        }

        public JToken Get(string path) { return Call(HttpMethod.Get, path); }

        public JToken Post(string path, object body = null) { return Call(HttpMethod.Post, path, body ?? new { }); }
    }
}
