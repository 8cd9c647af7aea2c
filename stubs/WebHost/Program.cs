// Stands in for IIS. Debian's xsp4 does not start on Mono 6.8, so this small console program hosts the
// example site instead: it makes an ASP.NET application domain over the site folder
// (ApplicationHost.CreateApplicationHost) and, inside that domain, feeds the requests of an HttpListener
// on localhost to HttpRuntime.ProcessRequest (see ListenerWorkerRequest.cs).
//
//   mono WebHost.exe --port 8080 --root <site folder> [--host localhost --host 127.0.0.1 ...]
//
// It prints "listening on http://<host>:<port>/" for each host once it serves, and runs until killed.
// ASP.NET loads the host class from <site>/bin, so WebHost.exe copies itself there when missing or
// different. When ASP.NET unloads the application (Web.config or bin changed), a new one is made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace TelleNo.Stubs.WebHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            string root = null;
            var hosts = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--root": root = value; i++; break;
                    case "--host": hosts.Add(value); i++; break;
                    default:
                        Console.Error.WriteLine("usage: mono WebHost.exe --port 8080 --root <site folder> [--host localhost ...]");
                        return 2;
                }
            }
            if (root == null || !Directory.Exists(root))
            {
                Console.Error.WriteLine("WebHost: --root must name the site folder (the one holding Web.config and bin/)");
                return 2;
            }
            root = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (hosts.Count == 0)
                hosts.AddRange(new[] { "localhost", "127.0.0.1" });
            string[] prefixes = hosts.Select(h => "http://" + h + ":" + port + "/").ToArray();

            CopySelfToBin(root);
            ThreadPool.GetMinThreads(out int workers, out int io);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), Math.Max(io, 16));

            for (bool first = true; ; first = false)
            {
                var host = (ListenerHost)ApplicationHost.CreateApplicationHost(typeof(ListenerHost), "/", root);
                host.Start(root, prefixes);
                foreach (string prefix in prefixes)
                    Console.WriteLine((first ? "listening on " : "application restarted, listening on ") + prefix);
                Console.Out.Flush();
                while (IsAlive(host))
                    Thread.Sleep(500);
            }
        }

        static bool IsAlive(ListenerHost host)
        {
            try { return host.IsListening(); }
            catch (Exception) { return false; } // the application domain was unloaded
        }

        // ASP.NET creates the host object in the site's domain, which only loads assemblies from <site>/bin.
        static void CopySelfToBin(string root)
        {
            string self = typeof(Program).Assembly.Location;
            string bin = Path.Combine(root, "bin");
            string target = Path.Combine(bin, Path.GetFileName(self));
            if (string.Equals(Path.GetFullPath(self), Path.GetFullPath(target), StringComparison.Ordinal))
                return;
            Directory.CreateDirectory(bin);
            if (File.Exists(target) && File.ReadAllBytes(target).SequenceEqual(File.ReadAllBytes(self)))
                return;
            File.Copy(self, target, true);
        }
    }

    /// <summary>Lives in the ASP.NET application domain: runs the listener there and hands each request to ASP.NET.</summary>
    public sealed class ListenerHost : MarshalByRefObject, IRegisteredObject
    {
        HttpListener listener;
        string root;

        public override object InitializeLifetimeService() => null; // never let the remoting lease expire

        public void Start(string siteRoot, string[] prefixes)
        {
            root = siteRoot;
            for (int attempt = 0; ; attempt++)
            {
                listener = new HttpListener { IgnoreWriteExceptions = true };
                foreach (string prefix in prefixes)
                    listener.Prefixes.Add(prefix);
                try { listener.Start(); break; }
                catch (Exception) when (attempt < 40) { Thread.Sleep(250); } // the previous domain may still hold the port
            }
            HostingEnvironment.RegisterObject(this);
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Close();
            new Thread(AcceptLoop) { IsBackground = true, Name = "WebHost accept" }.Start();
        }

        public bool IsListening() => listener.IsListening;

        void AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { continue; }
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
        }

        void Serve(object state)
        {
            var context = (HttpListenerContext)state;
            ListenerWorkerRequest request = null;
            try
            {
                request = new ListenerWorkerRequest(context, root);
                HttpRuntime.ProcessRequest(request);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WebHost: " + context.Request.HttpMethod + " " + context.Request.RawUrl + ": " + ex);
                if (request == null || !request.Ended)
                {
                    try { context.Response.StatusCode = 500; context.Response.Close(); }
                    catch (Exception) { }
                }
            }
        }

        public void Stop(bool immediate)
        {
            Close();
            HostingEnvironment.UnregisterObject(this);
        }

        void Close()
        {
            try { listener.Close(); }
            catch (Exception) { }
        }
    }
}
