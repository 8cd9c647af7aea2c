// Stand-in for Papertrail's syslog-over-TLS endpoint (logsN.papertrailapp.com:<port>; an outside logging service
// that cannot be reached here), which belvoVel's PapertrailLoggingProvider writes to: it opens a TCP connection,
// authenticates TLS as a client for its configured host name, accepting only a certificate that validates, writes
// one entry as a CRLF-terminated line and closes. This server listens on 127.0.0.1 with TLS (TcpListener +
// SslStream), using the certificate for CN=localhost that make-cert.sh makes and makes trusted on this machine,
// and appends each line it receives (newline-delimited, as the provider sends) to a file, one line each.
//
//   mono Papertrail.exe --cert <server.pfx> --out <file> [--port <port>]     (default port 6514)
//
// The .pfx is make-cert.sh's server.pfx (empty password): bash stubs/Papertrail/make-cert.sh first.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Papertrail
{
    internal static class Program
    {
        private static readonly object FileLock = new object();

        private static int Main(string[] args)
        {
            int port = 6514;
            string certFile = null, outFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                bool hasValue = i + 1 < args.Length;
                if (args[i] == "--port" && hasValue && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--cert" && hasValue) certFile = args[++i];
                else if (args[i] == "--out" && hasValue) outFile = args[++i];
                else { certFile = null; break; }
            }
            if (certFile == null || outFile == null)
            {
                Console.Error.WriteLine("usage: mono Papertrail.exe --cert <server.pfx> --out <file> [--port <port>]");
                return 2;
            }

            if (!File.Exists(certFile))
            {
                Console.Error.WriteLine(certFile + " not found: run stubs/Papertrail/make-cert.sh first");
                return 2;
            }
            var certificate = new X509Certificate2(certFile, "");
            if (!certificate.HasPrivateKey)
            {
                Console.Error.WriteLine(certFile + " holds no private key");
                return 2;
            }
            outFile = Path.GetFullPath(outFile);
            Directory.CreateDirectory(Path.GetDirectoryName(outFile));

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Papertrail stand-in on 127.0.0.1:" + port + " (TLS, " + certificate.Subject + "), appending lines to " + outFile);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Receive(client, certificate, outFile)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Completes the TLS handshake and stores every line the client sends until it closes.</summary>
        private static void Receive(TcpClient client, X509Certificate2 certificate, string outFile)
        {
            try
            {
                using (client)
                using (var tls = new SslStream(client.GetStream(), false))
                {
                    client.ReceiveTimeout = 300000;
                    tls.AuthenticateAsServer(certificate, false, false);
                    using (var reader = new StreamReader(tls, new UTF8Encoding(false)))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.Length == 0) continue;
                            lock (FileLock)
                                File.AppendAllText(outFile, line + "\n", new UTF8Encoding(false));
                            Console.WriteLine("[papertrail] " + line);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A client that refuses the certificate closes during the handshake; nothing is stored then.
                Console.Error.WriteLine("[papertrail] " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}
