// Stands in for IIS. Debian's xsp4 does not start on Mono 6.8, so this small console program hosts the
// example site instead: an HttpListener on localhost takes the requests, and each one is handed to
// ASP.NET (HttpRuntime.ProcessRequest) inside an application domain made over the site folder by
// ApplicationHost.CreateApplicationHost (see SiteHost.cs and WorkerRequest.cs).
//
//   mono WebHost.exe --port 8080 --root <site folder> [--host localhost --host 127.0.0.1 ...]
//
// Without --host it answers for http://localhost:<port>/ and http://127.0.0.1:<port>/ (both on the
// loopback address). It prints "listening on http://<host>:<port>/" for each once it serves, and runs
// until it is killed (it does not read stdin). ASP.NET loads SiteHost from <site>/bin, so WebHost.exe
// copies itself there when it is missing or different. When ASP.NET unloads the application (Web.config
// or bin changed) the next request makes a new one, as IIS would (Mono aborts requests still running
// in the old one). The listener stays in the first domain on purpose: with it inside the site's domain,
// Mono 6.8 crashed (SIGSEGV) on about one application restart in eight.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace TelleNo.Stubs.WebHost
{
    public static class Program
    {
        static string root;
        static SiteHost site;
        static bool started;
        static readonly object siteLock = new object();

        public static int Main(string[] args)
        {
            int port = 8080;
            var hosts = new System.Collections.Generic.List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when int.TryParse(value, out port): i++; break;
                    case "--root" when value != null: root = value; i++; break;
                    case "--host" when value != null: hosts.Add(value); i++; break;
                    default:
                        Console.Error.WriteLine("usage: mono WebHost.exe --port 8080 --root <site folder> [--host localhost ...]");
                        return 2;
                }
            }
            if (root == null || !File.Exists(Path.Combine(root, "Web.config")))
            {
                Console.Error.WriteLine("WebHost: --root must name the site folder (the one holding Web.config)");
                return 2;
            }
            root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (hosts.Count == 0)
                hosts.AddRange(new[] { "localhost", "127.0.0.1" });

            CopySelfToBin();
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), Math.Max(io, 16));

            var listener = new HttpListener { IgnoreWriteExceptions = true };
            foreach (string host in hosts)
                listener.Prefixes.Add("http://" + host + ":" + port + "/");
            try { listener.Start(); }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WebHost: cannot listen on port " + port + ": " + ex.Message);
                return 1;
            }
            CurrentSite();
            foreach (string prefix in listener.Prefixes)
                Console.WriteLine("listening on " + prefix);
            Console.Out.Flush();

            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("WebHost: accept failed: " + ex.Message);
                    continue;
                }
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
        }

        static void Serve(object state)
        {
            var context = (HttpListenerContext)state;
            var request = context.Request;
            ResponseData answer = null;
            try
            {
                RequestData data = RequestData.From(request);
                for (int attempt = 0; answer == null && attempt < 3; attempt++)
                {
                    SiteHost host = CurrentSite();
                    try { answer = host.Process(data); }
                    catch (AppDomainUnloadedException) { Forget(host); } // unloaded before it started: make a new one
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException)
                    Thread.ResetAbort(); // the application was unloaded in the middle of this request
                Console.Error.WriteLine("WebHost: " + request.HttpMethod + " " + request.RawUrl + ": " + ex);
            }
            if (answer == null)
                answer = ResponseData.Text(503, "Service Unavailable", "The application is restarting.");
            Send(context, answer);
        }

        static void Send(HttpListenerContext context, ResponseData answer)
        {
            var response = context.Response;
            try
            {
                response.StatusCode = answer.Status;
                if (!string.IsNullOrEmpty(answer.StatusDescription))
                    response.StatusDescription = answer.StatusDescription;
                string declaredLength = null;
                bool keepAlive = answer.KeepAlive;
                foreach (string[] header in answer.Headers)
                {
                    switch (header[0].ToLowerInvariant())
                    {
                        case "content-length": declaredLength = header[1]; break; // sent from the body below
                        case "transfer-encoding":
                        case "keep-alive": break;
                        case "content-type": response.ContentType = header[1]; break;
                        case "connection": keepAlive &= !header[1].Equals("close", StringComparison.OrdinalIgnoreCase); break;
                        default: response.Headers.Add(header[0], header[1]); break; // Set-Cookie may come many times
                    }
                }
                response.KeepAlive = keepAlive;
                if (answer.Status == 204 || answer.Status == 304)
                {
                    // no body may follow these (Web API answers a void action with 204 whatever was written)
                }
                else if (context.Request.HttpMethod == "HEAD")
                {
                    response.ContentLength64 = long.TryParse(declaredLength, out long length) ? length : answer.Body.Length;
                }
                else
                {
                    response.ContentLength64 = answer.Body.Length;
                    response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                }
                response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WebHost: sending the answer to " + context.Request.RawUrl + " failed: " + ex.Message);
                try { response.Abort(); } catch (Exception) { }
            }
        }

        static SiteHost CurrentSite()
        {
            lock (siteLock)
            {
                if (site == null)
                {
                    site = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", root);
                    site.Init(root);
                    if (started)
                        Console.WriteLine("application restarted");
                    started = true;
                }
                return site;
            }
        }

        static void Forget(SiteHost host)
        {
            lock (siteLock)
            {
                if (site == host)
                    site = null;
            }
        }

        // ASP.NET creates SiteHost in the site's domain, which only loads assemblies from <site>/bin.
        static void CopySelfToBin()
        {
            string self = typeof(Program).Assembly.Location;
            string bin = Path.Combine(root, "bin");
            string target = Path.Combine(bin, Path.GetFileName(self));
            if (Path.GetFullPath(self) == Path.GetFullPath(target))
                return;
            Directory.CreateDirectory(bin);
            if (File.Exists(target) && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(self)))
                return;
            File.Copy(self, target, true);
        }
    }
}
