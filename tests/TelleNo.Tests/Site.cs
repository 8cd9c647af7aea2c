using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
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
        /// <summary>The password of the customers the tests register.</summary>
        public const string Password = "Secret1!";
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

        /// <summary>
        /// Runs a statement on a catalogue of the stand-in database (@p0, @p1, ... are the values) and
        /// returns the first column of its first row.
        /// </summary>
        public static object Sql(string catalog, string sql, params object[] values)
        {
            using (var connection = new SqlConnection("Data Source=127.0.0.1,14330;Initial Catalog=" + catalog + ";User ID=sa;Password=x;Encrypt=False"))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The e-mails the SMTP stand-in received for a recipient, oldest first, once there are at
        /// least count of them (or after 10 seconds, whatever there are).
        /// </summary>
        public static string[] Mails(string recipient, int count)
        {
            string folder = Path.Combine(Root, "site", "App_Data", "run", "mail");
            string[] mails = new string[0];
            for (int i = 0; i < 100 && mails.Length < count; i++, Thread.Sleep(100))
                mails = Directory.GetFiles(folder, "*.eml").OrderBy(f => f, StringComparer.Ordinal).Select(File.ReadAllText)
                    .Where(m => m.Contains("X-Envelope-To: <" + recipient + ">")).ToArray();
            return mails;
        }

        /// <summary>
        /// A copy of the site folder under the given folder, with one of its files (a path inside the
        /// site) changed by edit; answers the copy's folder, for StartAnother.
        /// </summary>
        public static string CopyOfSite(string copy, string file, Func<string, string> edit)
        {
            if (Directory.Exists(copy)) Directory.Delete(copy, true);
            foreach (string original in Directory.GetFiles(Path.Combine(Root, "site"), "*", SearchOption.AllDirectories))
            {
                string target = copy + original.Substring(Path.Combine(Root, "site").Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(original, target);
            }
            string path = Path.Combine(copy, file);
            File.WriteAllText(path, edit(File.ReadAllText(path)));
            return copy;
        }

        /// <summary>
        /// A second site process over the same folder (or another site folder), listening on another
        /// port for the given host name; disposing it stops it.
        /// </summary>
        public static IDisposable StartAnother(int port, string host, string root = "site")
        {
            var another = new AnotherSite(Process.Start(new ProcessStartInfo("mono", "stubs/WebHost/bin/Debug/net48/WebHost.exe --port " + port + " --root " + root + " --host " + host)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true
            }));
            try
            {
                Assert.Contains("listening", another.Process.StandardOutput.ReadLine());
                return another;
            }
            catch
            {
                another.Dispose();
                throw;
            }
        }

        class AnotherSite : IDisposable
        {
            public readonly Process Process;

            public AnotherSite(Process process) { Process = process; }

            public void Dispose()
            {
                Process.Kill();
                Process.WaitForExit();
                Process.Dispose();
            }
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

        /// <summary>
        /// Adds a line to the visitor's basket, running the named workflow after it if one is given,
        /// and answers the basket.
        /// </summary>
        public JToken AddLine(string sku, int quantity, object attributes = null, string workflow = null)
        {
            return Post("api/orderwebservice/AddOrderLine", new { jsonArguments = new { sku, quantity, attributes = attributes ?? new { }, executeWorkflow = workflow } });
        }

        /// <summary>
        /// Gives the visitor's basket a new address as its shipping and billing address (in Leeds unless
        /// another country and county/state are given) and answers the basket.
        /// </summary>
        public JToken GiveAddresses(string firstName, string lastName, string country = "GB", string countyState = "West Yorkshire")
        {
            var address = new { FirstName = firstName, LastName = lastName, Phone = "0113 496 0000", Address1 = "1 High St", City = "Leeds", CountyState = countyState, Country = country, ZipCode = "LS1 1AA" };
            Post("api/orderwebservice/AddShippingAddress", address);
            return Post("api/orderwebservice/AddBillingAddress", address);
        }

        /// <summary>
        /// Registers a new customer with the password Site.Password and answers its user name, its
        /// e-mail address (short enough that the reset mail's quoted-printable lines keep "resetguid=3D" whole).
        /// </summary>
        public string Register(string firstName, string lastName)
        {
            string email = "c" + Guid.NewGuid().ToString("N").Substring(0, 20) + "@example.com";
            Post("api/customerwebservice/AddCustomer", new { firstname = firstName, lastname = lastName, username = email, password = Site.Password, email, telephone = "0123" });
            return email;
        }

        /// <summary>Signs the visitor in; answers whether the site accepted the user name and password.</summary>
        public bool SignIn(string userName, string password = Site.Password)
        {
            return (bool)Post("api/securitywebservice/Login", new { loginUsername = userName, loginPassword = password });
        }
    }
}
