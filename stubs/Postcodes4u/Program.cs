// Stand-in for the Postcodes4u web service (an outside postcode lookup service that cannot be reached here),
// which TelleNo's Postcodes4uPostcodeProvider calls as <url>bypostcode/json?username=&key=&postcode= and
// <url>byid/json?username=&key=&id=. This HttpListener server on localhost answers both from the addresses in a
// small data file (addresses.json, made-up addresses in made-up ZZ postcodes; each entry is the address object
// the service returns for byid, with its AddressId and Postcode):
//   bypostcode/json -> {"Summaries":[{"Id":..,"StreetAddress":<Line1>,"Place":<PostTown>}, ...]} for the entries
//                      whose postcode matches (case and spaces ignored); [] when none do
//   byid/json       -> {"address":{...the entry...}}, or {"address":null} for an unknown id
// A request without username or key gets an Error and no Summaries/address, as a refused call would.
//
//   mono Postcodes4u.exe [--port <port>] [--data <addresses.json>]     (default port 8091, the file beside the exe)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace Postcodes4u
{
    internal static class Program
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static List<Dictionary<string, object>> _addresses;

        private static int Main(string[] args)
        {
            int port = 8091;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "addresses.json");
            for (int i = 0; i < args.Length; i++)
            {
                bool hasValue = i + 1 < args.Length;
                if (args[i] == "--port" && hasValue && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--data" && hasValue) data = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: mono Postcodes4u.exe [--port <port>] [--data <addresses.json>]");
                    return 2;
                }
            }

            _addresses = new List<Dictionary<string, object>>();
            foreach (object entry in (IEnumerable)Json.DeserializeObject(File.ReadAllText(data)))
                _addresses.Add((Dictionary<string, object>)entry);

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Postcodes4u stand-in on http://localhost:" + port + "/ with " + _addresses.Count + " addresses from " + Path.GetFullPath(data));
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Handle(context.Request, context.Response); }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine("[postcodes4u] " + ex);
                        try { Send(context.Response, 500, new Dictionary<string, object> { { "Error", ex.Message } }); } catch { }
                    }
                });
            }
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
            bool byPostcode = path.EndsWith("/bypostcode/json"), byId = path.EndsWith("/byid/json");
            if (!byPostcode && !byId)
            {
                Send(response, 404, new Dictionary<string, object> { { "Error", "Unknown service " + request.Url.AbsolutePath } });
                return;
            }

            var query = request.QueryString;
            if (string.IsNullOrEmpty(query["username"]) || string.IsNullOrEmpty(query["key"]))
            {
                Console.WriteLine("[postcodes4u] " + path + " refused: no username or key");
                Send(response, 200, new Dictionary<string, object> { { "Error", "Invalid username or key" } });
                return;
            }

            if (byPostcode)
            {
                string postcode = Normalise(query["postcode"]);
                var summaries = new List<object>();
                foreach (var address in _addresses)
                {
                    if (postcode.Length == 0 || Normalise(Text(address, "Postcode")) != postcode) continue;
                    summaries.Add(new Dictionary<string, object>
                    {
                        { "Id", address["AddressId"] },
                        { "StreetAddress", Text(address, "Line1") },
                        { "Place", Text(address, "PostTown") }
                    });
                }
                Console.WriteLine("[postcodes4u] postcode '" + query["postcode"] + "' -> " + summaries.Count + " addresses");
                Send(response, 200, new Dictionary<string, object> { { "Summaries", summaries } });
            }
            else
            {
                Dictionary<string, object> found = null;
                foreach (var address in _addresses)
                    if (Convert.ToString(address["AddressId"]) == (query["id"] ?? "").Trim()) found = address;
                Console.WriteLine("[postcodes4u] id '" + query["id"] + "' -> " + (found == null ? "not found" : Text(found, "Line1")));
                Send(response, 200, new Dictionary<string, object> { { "address", found } });
            }
        }

        private static string Text(Dictionary<string, object> address, string field)
        {
            object value;
            return address.TryGetValue(field, out value) && value != null ? value.ToString() : null;
        }

        /// <summary>"zz1 1aa" and "ZZ11AA" are the same postcode as "ZZ1 1AA".</summary>
        private static string Normalise(string postcode)
        {
            var sb = new StringBuilder();
            foreach (char c in postcode ?? "")
                if (!char.IsWhiteSpace(c)) sb.Append(char.ToUpperInvariant(c));
            return sb.ToString();
        }

        private static void Send(HttpListenerResponse response, int status, object body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(body));
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }
    }
}
