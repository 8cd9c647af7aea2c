// Stands in for IIS (Debian's xsp4 does not start on Mono 6.8): the part of the host that lives in the
// site's ASP.NET application domain, and the request and answer it is handed across the domain border.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;

namespace TelleNo.Stubs.WebHost
{
    /// <summary>Made by ApplicationHost.CreateApplicationHost in the site's domain; runs each request there.</summary>
    public sealed class SiteHost : MarshalByRefObject
    {
        string root;

        public override object InitializeLifetimeService() => null; // never let the remoting lease expire

        public void Init(string siteRoot) => root = siteRoot;

        public ResponseData Process(RequestData request)
        {
            var worker = new WorkerRequest(request, root);
            try
            {
                HttpRuntime.ProcessRequest(worker); // may queue the request and run it on another thread
                return worker.WaitForAnswer();
            }
            catch (Exception ex) when (!(ex is System.Threading.ThreadAbortException))
            {
                Console.Error.WriteLine("WebHost: " + request.Verb + " " + request.RawUrl + ": " + ex);
                return ResponseData.Text(500, "Internal Server Error", ex.ToString());
            }
        }
    }

    [Serializable]
    public sealed class RequestData
    {
        public string Verb, RawUrl, HttpVersion, HostName, LocalAddress, RemoteAddress;
        public int LocalPort, RemotePort;
        public string[][] Headers; // name, value
        public byte[] Body;

        public static RequestData From(HttpListenerRequest request)
        {
            var data = new RequestData
            {
                Verb = request.HttpMethod,
                RawUrl = request.RawUrl.StartsWith("/", StringComparison.Ordinal) ? request.RawUrl : request.Url.PathAndQuery,
                HttpVersion = "HTTP/" + request.ProtocolVersion.ToString(2),
                HostName = request.Url.Host, // from the Host header, as IIS gives SERVER_NAME
                LocalAddress = request.LocalEndPoint.Address.ToString(),
                LocalPort = request.LocalEndPoint.Port,
                RemoteAddress = request.RemoteEndPoint.Address.ToString(),
                RemotePort = request.RemoteEndPoint.Port,
                Headers = Array.ConvertAll(request.Headers.AllKeys, name => new[] { name, request.Headers[name] }),
                Body = new byte[0],
            };
            if (request.HasEntityBody)
            {
                using (var body = new System.IO.MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    data.Body = body.ToArray();
                }
            }
            return data;
        }
    }

    [Serializable]
    public sealed class ResponseData
    {
        public int Status = 200;
        public string StatusDescription = "OK";
        public List<string[]> Headers = new List<string[]>(); // name, value; a name may come many times
        public byte[] Body = new byte[0];
        public bool KeepAlive = true;

        public static ResponseData Text(int status, string description, string text)
        {
            var answer = new ResponseData { Status = status, StatusDescription = description, Body = Encoding.UTF8.GetBytes(text), KeepAlive = false };
            answer.Headers.Add(new[] { "Content-Type", "text/plain; charset=utf-8" });
            return answer;
        }
    }
}
