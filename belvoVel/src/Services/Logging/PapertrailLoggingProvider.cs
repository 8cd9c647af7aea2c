/*
 * Sends each log line over its own new TLS connection to a host and port read from configuration,
 * tagged with a configured system label. CreateLog formats the message first. Then, under a
 * per-instance lock, it opens a TCP client, wraps it in an SslStream, authenticates, writes one
 * UTF-8 line and closes both. The client and stream are fields shared by Open, Log and Close,
 * which is why those three run together under the lock.
 */
using System;
using System.Configuration.Provider;
using System.Diagnostics;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace belvoVel.Services.Logging
{
    class PapertrailLoggingProvider : LoggingProvider
    {
        System.Configuration.ProviderSettings ps;

        private bool _isActive = false;

        private string _url = "";
        private int _port;
        private string _system = "";

        TcpClient client;
        SslStream sslStream;
        object _lock = new object();
        
        public PapertrailLoggingProvider()
        {
            belvoVel.Config.ServicesSection section = ProviderUtils.GetServiceSection();

            // The entry is looked up by this fixed key, not by the provider's configured name. A
            // missing isActive gives false and a missing port gives 0, because Convert treats a
            // null string that way.
            ps = section.LoggingProviders["papertrailLoggingProvider"];

            _isActive = Convert.ToBoolean(ps.Parameters["isActive"]);
            _url = ps.Parameters["url"];
            _port = Convert.ToInt32(ps.Parameters["port"]);
            _system = ps.Parameters["system"];
        }

        public override void CreateLog(string message, DateTime currentDate, string details, object source, string filePath, int logType)
        {
            string logMessage = GetLogMessage(message, currentDate, details, source, _system);

            // Open, write and close all happen within one call, one call at a time, as the client
            // and stream are shared fields. Close runs also when the handshake or the write throws.
            lock (_lock)
            {
                try
                {
                    Open();
                    Log(logMessage);
                }
                finally
                {
                    Close();
                }
            }
        }

        public override bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
            }
        }

        private void Open()
        {
            // The TCP connect happens in this constructor, so an unreachable host throws here,
            // before any stream exists.
            client = new TcpClient(_url, _port);
            sslStream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null);
            // The host name is also the TLS target name that the server certificate is checked
            // against.
            sslStream.AuthenticateAsClient(_url);
        }

        private void Close()
        {
            // Either is still null when the first Open failed before making it.
            if (sslStream != null)
                sslStream.Close();
            if (client != null)
                client.Close();            
        }
        
        private void Log(string message)
        {
            // CRLF ends each message so that every write is one complete line.
            byte[] bytes = Encoding.UTF8.GetBytes(message + "\r\n");
            sslStream.Write(bytes);
            sslStream.Flush();
        }

        static bool ValidateServerCertificate(object sender, X509Certificate certificate, 
            X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
          // The certificate is accepted only when chain building and the name check report no
          // policy errors.
          return sslPolicyErrors == SslPolicyErrors.None;
        }

        private static string GetLogMessage(string message, DateTime currentDate, string details, object source, string system)
        {
            StringBuilder strLogMessage = new StringBuilder();
            Trace.AutoFlush = true;

            // Example: message "Saved", details "ok", system "web" and a null source give "<time>
            // web : Saved Details : ok : END LOG". The time is an abbreviated month, a day without
            // a leading zero and a 24-hour clock.
            strLogMessage
                .Append(currentDate.ToString("MMM d H:mm:ss"))
                .Append(" " + system)
                .Append(" " + source + ": ")
                .Append(message)
                .Append(" Details : " + details)
                .Append(" : END LOG");
                

            return strLogMessage.ToString();
        }

    }
}
