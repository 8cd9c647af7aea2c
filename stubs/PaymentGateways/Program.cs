// Stand-in for the payment gateways TelleNo talks to (PayPal, SagePay): billing services that cannot be
// reached here. Each runs on its own localhost port with HttpListener. They answer unpaid (PayPal INVALID,
// SagePay never reports a payment) unless a test's own call to a /_stand-in/ control endpoint says otherwise.
//
//   mono PaymentGateways.exe [--paypal <port>] [--sagepay <port>]     (defaults 8092 and 8093)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace PaymentGateways
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int payPalPort = 8092, sagePayPort = 8093;
            for (int i = 0; i < args.Length; i++)
            {
                int port;
                bool hasValue = i + 1 < args.Length && int.TryParse(args[i + 1], out port);
                if (args[i] == "--paypal" && hasValue) payPalPort = int.Parse(args[++i]);
                else if (args[i] == "--sagepay" && hasValue) sagePayPort = int.Parse(args[++i]);
                else
                {
                    Console.Error.WriteLine("usage: mono PaymentGateways.exe [--paypal <port>] [--sagepay <port>]");
                    return 2;
                }
            }

            Serve("paypal", payPalPort, new PayPalStandIn().Handle);
            Serve("sagepay", sagePayPort, new SagePayStandIn("http://localhost:" + sagePayPort).Handle);
            Console.WriteLine("PayPal stand-in on http://localhost:" + payPalPort + "/, SagePay stand-in on http://localhost:" + sagePayPort + "/");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Listens on localhost:port and hands each request to the handler on a pool thread.</summary>
        private static void Serve(string name, int port, Action<Request, HttpListenerResponse> handler)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        var response = context.Response;
                        var raw = context.Request;
                        // Mono's HttpListener has already answered 411 to a POST without Content-Length
                        // (e.g. curl -X POST with no -d); such a request must change nothing.
                        if (raw.HttpMethod == "POST" && raw.Headers["Content-Length"] == null && !string.Equals(raw.Headers["Transfer-Encoding"], "chunked", StringComparison.OrdinalIgnoreCase))
                            return;
                        try
                        {
                            var request = new Request(context.Request);
                            handler(request, response);
                        }
                        catch (Exception ex)
                        {
                            Console.Error.WriteLine("[" + name + "] " + ex);
                            try { Http.Text(response, 500, "stand-in error: " + ex.Message); } catch { }
                        }
                    });
                }
            }) { IsBackground = true, Name = name }.Start();
        }
    }

    /// <summary>The parts of a request the stand-ins read: method, path, query and form fields.</summary>
    internal class Request
    {
        public string Method;
        public string Path;
        public string Body;
        public List<KeyValuePair<string, string>> Query;
        public List<KeyValuePair<string, string>> Form;

        public Request(HttpListenerRequest r)
        {
            Method = r.HttpMethod;
            Path = r.Url.AbsolutePath;
            Query = Http.ParseForm(r.Url.Query.TrimStart('?'));
            using (var reader = new StreamReader(r.InputStream, Encoding.UTF8))
                Body = reader.ReadToEnd();
            Form = Http.ParseForm(Body);
        }

        public string QueryValue(string name) { return Http.Get(Query, name); }
        public string FormValue(string name) { return Http.Get(Form, name); }
    }

    internal static class Http
    {
        /// <summary>Parses application/x-www-form-urlencoded text ('+' is a space), keeping the order.</summary>
        public static List<KeyValuePair<string, string>> ParseForm(string text)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(text)) return list;
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                list.Add(new KeyValuePair<string, string>(Decode(name), Decode(value)));
            }
            return list;
        }

        private static string Decode(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

        /// <summary>First value of a field (names compared case-insensitively), or null.</summary>
        public static string Get(List<KeyValuePair<string, string>> fields, string name)
        {
            foreach (var f in fields)
                if (string.Equals(f.Key, name, StringComparison.OrdinalIgnoreCase)) return f.Value;
            return null;
        }

        public static void Text(HttpListenerResponse response, int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }
    }
}
