using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace TelleNo.Tests
{
    /// <summary>
    /// Logging (the plug-in's Umbraco provider and belvoVel's Papertrail provider) from the running
    /// site, read where it ends up: the Umbraco log, the daily log file and the Papertrail stand-in's
    /// lines. E-mail (the plug-in's messaging provider) is read in the customer and order tests.
    /// The licence check's refusal of another host is StartTests' FreshSiteRefusesAHostThatIsNotLocalhostWithoutAKey.
    /// </summary>
    [Collection("site")]
    public class LoggingAndMailTests
    {
        static string AppData(string path)
        {
            return Path.Combine(Site.Root, "site", "App_Data", path);
        }

        /// <summary>The text of the file once it holds the text, waiting a little for it.</summary>
        static string WaitFor(string path, string text)
        {
            for (int i = 0; i < 50; i++, Thread.Sleep(100))
            {
                if (!File.Exists(path))
                    continue;
                using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    string content = reader.ReadToEnd();
                    if (content.Contains(text))
                        return content;
                }
            }
            throw new Xunit.Sdk.XunitException(text + " not found in " + path);
        }

        [Fact]
        public void LogEntryReachesUmbracoLogDailyFileAndPapertrail()
        {
            string email = "nobody-" + Guid.NewGuid().ToString("N") + "@example.com";
            Assert.Equal("Nomemberfound", (string)Site.NewVisitor().Post("api/customerwebservice/GenerateResetToken", new { email }));

            Assert.Contains("Debug\t0\tLog Message", WaitFor(AppData("Logs/umbraco-log.txt"), "Customer not found" + email));
            string daily = WaitFor(AppData("Logs/TelleNo/" + DateTime.Now.ToString("dd-MM-yy") + ".txt"), "Customer not found" + email);
            Assert.Contains("Unable to find Customer", daily);
            string line = WaitFor(AppData("run/papertrail/lines.log"), "Customer not found" + email).Split('\n').Single(l => l.Contains(email));
            Assert.EndsWith(" TelleNo CustomerWebServiceController: Unable to find Customer Details : Customer not found" + email + " : END LOG", line);

            // Entries logged at the same moment all reach the daily file (two bursts of 25 requests),
            System.Net.ServicePointManager.FindServicePoint(new Uri(Site.Url)).ConnectionLimit = 25;
            ThreadPool.SetMinThreads(50, 50);
            string[] emails = Enumerable.Range(0, 50).Select(i => "nobody-" + Guid.NewGuid().ToString("N") + "@example.com").ToArray();
            for (int burst = 0; burst < emails.Length; burst += 25)
            {
                var gate = new ManualResetEventSlim();
                var threads = emails.Skip(burst).Take(25).Select(e => new Thread(() => { var visitor = Site.NewVisitor(); gate.Wait(); visitor.Send(System.Net.Http.HttpMethod.Post, "api/customerwebservice/GenerateResetToken", new { email = e }); })).ToList();
                threads.ForEach(t => t.Start());
                gate.Set();
                threads.ForEach(t => t.Join());
            }
            daily = WaitFor(AppData("Logs/TelleNo/" + DateTime.Now.ToString("dd-MM-yy") + ".txt"), "Customer not found" + emails.Last());
            Assert.All(emails, e => Assert.Contains("Customer not found" + e, daily));
            // and each reaches Papertrail too.
            Assert.All(emails, e => WaitFor(AppData("run/papertrail/lines.log"), "Customer not found" + e));
        }
    }
}
