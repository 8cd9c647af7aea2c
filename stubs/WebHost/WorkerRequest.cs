// Stands in for IIS (Debian's xsp4 does not start on Mono 6.8): the HttpWorkerRequest through which
// ASP.NET reads one request and writes its answer. The application is rooted at "/" over the site
// folder. The request body was read whole before ASP.NET runs; the answer is buffered and handed back
// when ASP.NET ends the request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Web;
using Microsoft.Win32.SafeHandles;

namespace TelleNo.Stubs.WebHost
{
    /// <summary>
    /// Runs one request through ASP.NET from a RequestData whose body was read whole beforehand,
    /// and buffers everything ASP.NET writes into a ResponseData that the caller collects with
    /// WaitForAnswer. The constructor splits the raw URL into the query, the unescaped path, and a
    /// file path plus path info: it probes the site folder, and the first prefix of the path that
    /// names an existing file wins. Output is gathered in a memory stream. Finish runs only once,
    /// from EndOfRequest or from a final flush. It turns that stream into the answer's body and
    /// releases the waiting caller.
    /// </summary>
    sealed class WorkerRequest : HttpWorkerRequest
    {
        static readonly HashSet<string> KnownRequestHeaders = new HashSet<string>(
            Enumerable.Range(0, RequestHeaderMaximum).Select(GetKnownRequestHeaderName), StringComparer.OrdinalIgnoreCase);

        readonly RequestData request;
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly string root, path, filePath, pathInfo, query;

        readonly ResponseData answer = new ResponseData();
        readonly MemoryStream output = new MemoryStream();
        readonly ManualResetEventSlim done = new ManualResetEventSlim();
        bool headersSent;
        EndOfSendNotification endOfSend;
        object endOfSendData;

        public WorkerRequest(RequestData request, string root)
        {
            this.request = request;
            this.root = root;
            foreach (string[] header in request.Headers)
                headers[header[0]] = header[1];

            int q = request.RawUrl.IndexOf('?');
            query = q < 0 ? "" : request.RawUrl.Substring(q + 1);
            path = Uri.UnescapeDataString(q < 0 ? request.RawUrl : request.RawUrl.Substring(0, q));
            if (path.Length == 0)
                path = "/";

            // "/page.aspx/more" -> file path "/page.aspx", path info "/more" (only when that file exists)
            filePath = path;
            pathInfo = "";
            for (int slash = path.IndexOf('/', 1); slash > 0; slash = path.IndexOf('/', slash + 1))
            {
                if (File.Exists(MapPath(path.Substring(0, slash))))
                {
                    filePath = path.Substring(0, slash);
                    pathInfo = path.Substring(slash);
                    break;
                }
            }
        }

        public ResponseData WaitForAnswer()
        {
            done.Wait();
            return answer;
        }

        // ---- the request

        public override string GetHttpVerbName() => request.Verb;
        public override string GetHttpVersion() => request.HttpVersion;
        public override string GetRawUrl() => request.RawUrl;
        public override string GetUriPath() => path;
        public override string GetFilePath() => filePath;
        public override string GetPathInfo() => pathInfo;
        public override string GetQueryString() => query;
        public override string GetFilePathTranslated() => MapPath(filePath);

        public override string GetAppPath() => "/";
        public override string GetAppPathTranslated() => root;

        public override string MapPath(string virtualPath)
        {
            string relative = (virtualPath ?? "").TrimStart('~').TrimStart('/');
            return Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
        }

        public override string GetServerName() => request.HostName;
        public override string GetLocalAddress() => request.LocalAddress;
        public override int GetLocalPort() => request.LocalPort;
        public override string GetRemoteAddress() => request.RemoteAddress;
        public override int GetRemotePort() => request.RemotePort;
        public override string GetRemoteName() => request.RemoteAddress;
        /// <summary>
        /// Always false, and HTTPS reads "off", because the listener only takes plain http; IIS
        /// reports true for requests that came over https.
        /// </summary>
        public override bool IsSecure() => false;
        /// <summary>
        /// This reports a lost client only once the answer is finished and never checks the socket,
        /// unlike IIS, which reports a client that has gone away.
        /// </summary>
        public override bool IsClientConnected() => !done.IsSet;

        public override string GetServerVariable(string name)
        {
            switch (name)
            {
                case "SERVER_NAME": return GetServerName();
                case "SERVER_PORT": return GetLocalPort().ToString();
                case "SERVER_PROTOCOL": return GetHttpVersion();
                case "SERVER_SOFTWARE": return "WebHost (IIS stand-in)";
                case "REMOTE_ADDR":
                case "REMOTE_HOST": return GetRemoteAddress();
                case "LOCAL_ADDR": return GetLocalAddress();
                case "HTTPS": return "off";
                case "APPL_PHYSICAL_PATH": return root;
                case "APPL_MD_PATH": return "/";
            }
            if (name != null && name.StartsWith("HTTP_", StringComparison.Ordinal))
                return GetUnknownRequestHeader(name.Substring(5).Replace('_', '-'));
            return null;
        }

        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentLength && request.Body.Length > 0)
                return request.Body.Length.ToString(); // also when it came chunked
            if (index == HeaderTransferEncoding)
                return null; // the body was already read whole
            return GetUnknownRequestHeader(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name) =>
            headers.TryGetValue(name, out string value) ? value : null;

        public override string[][] GetUnknownRequestHeaders()
        {
            string[][] unknown = request.Headers.Where(header => !KnownRequestHeaders.Contains(header[0])).ToArray();
            return unknown.Length == 0 ? null : unknown;
        }

        public override bool IsEntireEntityBodyIsPreloaded() => true;
        public override byte[] GetPreloadedEntityBody() => request.Body.Length == 0 ? null : request.Body;
        public override int GetPreloadedEntityBodyLength() => request.Body.Length;
        public override int GetTotalEntityBodyLength() => request.Body.Length;
        /// <summary>
        /// This always gives 0, because the whole body is handed over as preloaded; IIS can leave
        /// the rest of a large body to be read from the connection here.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) => 0;
        public override int ReadEntityBody(byte[] buffer, int offset, int size) => 0;

        public override int GetPreloadedEntityBody(byte[] buffer, int offset)
        {
            int count = Math.Min(request.Body.Length, buffer.Length - offset);
            if (count <= 0)
                return 0;
            Buffer.BlockCopy(request.Body, 0, buffer, offset, count);
            return count;
        }

        // ---- the answer

        public override void SendStatus(int statusCode, string description)
        {
            answer.Status = statusCode;
            answer.StatusDescription = description;
        }

        public override void SendKnownResponseHeader(int index, string value) =>
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);

        public override void SendUnknownResponseHeader(string name, string value) =>
            answer.Headers.Add(new[] { name, value });

        public override void SendResponseFromMemory(byte[] data, int length) => output.Write(data, 0, length);

        public override void SendResponseFromMemory(IntPtr data, int length)
        {
            var copy = new byte[length];
            Marshal.Copy(data, copy, 0, length);
            output.Write(copy, 0, length);
        }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                CopyFrom(file, offset, length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            using (var file = new FileStream(new SafeFileHandle(handle, false), FileAccess.Read))
                CopyFrom(file, offset, length);
        }

        void CopyFrom(FileStream file, long offset, long length)
        {
            file.Seek(offset, SeekOrigin.Begin);
            if (length < 0)
                length = file.Length - offset;
            var buffer = new byte[81920];
            for (int read; length > 0 && (read = file.Read(buffer, 0, (int)Math.Min(buffer.Length, length))) > 0; length -= read)
                output.Write(buffer, 0, read);
        }

        public override bool HeadersSent() => headersSent;
        public override void CloseConnection() => answer.KeepAlive = false;

        public override void FlushResponse(bool finalFlush)
        {
            headersSent = true;
            if (finalFlush)
                Finish(); // Mono's 503/error paths end with this and never call EndOfRequest
        }

        public override void SetEndOfSendNotification(EndOfSendNotification callback, object extraData)
        {
            endOfSend = callback;
            endOfSendData = extraData;
        }

        public override void EndOfRequest()
        {
            Finish();
            try { endOfSend?.Invoke(this, endOfSendData); }
            catch (Exception) { }
        }

        void Finish()
        {
            lock (done)
            {
                if (done.IsSet)
                    return;
                answer.Body = output.ToArray();
                done.Set();
            }
        }
    }
}
