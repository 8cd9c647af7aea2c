// Stand-in for the SMTP server the shop sends its e-mails to (UmbracoCommerceMessagingProvider's SmtpClient;
// an outside mail server that cannot be reached here). A minimal SMTP server (RFC 5321) on 127.0.0.1:
// EHLO/HELO, MAIL FROM, RCPT TO, DATA (with dot-unstuffing), RSET, NOOP, QUIT, and AUTH LOGIN/PLAIN, which it
// accepts for any user name and password because the provider always sets credentials. No TLS (the provider's
// SSL setting must be false). Nothing is delivered: each message is stored as <data>/<timestamp>-<n>.eml, the
// raw message as received with the envelope (X-Envelope-From, one X-Envelope-To per recipient) in front.
//
//   mono Smtp.exe --data <folder> [--port <port>]     (default port 2525)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Smtp
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 2525;
            string data = null;
            for (int i = 0; i < args.Length; i++)
            {
                bool hasValue = i + 1 < args.Length;
                if (args[i] == "--port" && hasValue && int.TryParse(args[i + 1], out port)) i++;
                else if (args[i] == "--data" && hasValue) data = args[++i];
                else { data = null; break; }
            }
            if (data == null)
            {
                Console.Error.WriteLine("usage: mono Smtp.exe --data <folder> [--port <port>]");
                return 2;
            }

            data = Path.GetFullPath(data);
            Directory.CreateDirectory(data);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP stand-in on 127.0.0.1:" + port + ", storing messages in " + data);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client, data).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>One SMTP connection: reads commands line by line and answers each.</summary>
    internal class Session
    {
        // Bytes are carried through unchanged: Latin-1 maps each byte to one char and back.
        private static readonly Encoding Raw = Encoding.GetEncoding(28591);
        private static int _counter;

        private readonly TcpClient _client;
        private readonly string _data;
        private Stream _in, _out;
        private string _helo = "";
        private string _from;
        private readonly List<string> _to = new List<string>();

        public Session(TcpClient client, string data) { _client = client; _data = data; }

        public void Run()
        {
            try
            {
                using (_client)
                {
                    _client.ReceiveTimeout = 300000;
                    _out = _client.GetStream();
                    _in = new BufferedStream(_out);
                    Reply("220 localhost SMTP stand-in ready");
                    string line;
                    while ((line = ReadLine()) != null)
                    {
                        if (!Command(line)) break;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[smtp] " + ex.Message);
            }
        }

        /// <summary>Answers one command; false when the session is over (QUIT).</summary>
        private bool Command(string line)
        {
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToUpperInvariant();
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();

            switch (verb)
            {
                case "EHLO":
                    _helo = arg;
                    Reset();
                    Reply("250-localhost Hello " + arg + "\r\n250-8BITMIME\r\n250 AUTH LOGIN PLAIN");
                    break;
                case "HELO":
                    _helo = arg;
                    Reset();
                    Reply("250 localhost Hello " + arg);
                    break;
                case "AUTH":
                    Auth(arg);
                    break;
                case "MAIL":
                    if (!arg.StartsWith("FROM:", StringComparison.OrdinalIgnoreCase)) { Reply("501 Syntax: MAIL FROM:<address>"); break; }
                    Reset();
                    _from = Address(arg.Substring(5));
                    Reply("250 OK");
                    break;
                case "RCPT":
                    if (_from == null) { Reply("503 Need MAIL before RCPT"); break; }
                    if (!arg.StartsWith("TO:", StringComparison.OrdinalIgnoreCase)) { Reply("501 Syntax: RCPT TO:<address>"); break; }
                    string to = Address(arg.Substring(3));
                    if (to.Length == 0) { Reply("501 Empty recipient"); break; }
                    _to.Add(to);
                    Reply("250 OK");
                    break;
                case "DATA":
                    if (_to.Count == 0) { Reply("503 Need RCPT before DATA"); break; }
                    Reply("354 End data with <CR><LF>.<CR><LF>");
                    string body = ReadData();
                    if (body == null) return false;
                    string file = Store(body);
                    Console.WriteLine("[smtp] message from <" + _from + "> to <" + string.Join(">, <", _to) + "> stored as " + file);
                    Reset();
                    Reply("250 OK queued as " + Path.GetFileName(file));
                    break;
                case "RSET":
                    Reset();
                    Reply("250 OK");
                    break;
                case "NOOP":
                    Reply("250 OK");
                    break;
                case "QUIT":
                    Reply("221 localhost closing connection");
                    return false;
                default:
                    Reply("502 Command not implemented");
                    break;
            }
            return true;
        }

        /// <summary>AUTH LOGIN / AUTH PLAIN, with or without an initial response; any credentials pass.</summary>
        private void Auth(string arg)
        {
            string[] parts = arg.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string mechanism = parts.Length > 0 ? parts[0].ToUpperInvariant() : "";
            string initial = parts.Length > 1 ? parts[1] : null;
            string user;
            if (mechanism == "LOGIN")
            {
                if (initial == null) { Reply("334 VXNlcm5hbWU6"); initial = ReadLine(); }  // "Username:"
                if (initial == null || initial == "*") { Reply("501 Authentication cancelled"); return; }
                user = Decode(initial);
                Reply("334 UGFzc3dvcmQ6");                                                    // "Password:"
                string password = ReadLine();
                if (password == null || password == "*") { Reply("501 Authentication cancelled"); return; }
            }
            else if (mechanism == "PLAIN")
            {
                if (initial == null) { Reply("334 "); initial = ReadLine(); }
                if (initial == null || initial == "*") { Reply("501 Authentication cancelled"); return; }
                // authzid NUL authcid NUL password
                string[] fields = Decode(initial).Split('\0');
                user = fields.Length > 1 ? fields[1] : "";
            }
            else
            {
                Reply("504 Unrecognized authentication type");
                return;
            }
            Console.WriteLine("[smtp] AUTH " + mechanism + " user '" + user + "' accepted");
            Reply("235 Authentication successful");
        }

        private static string Decode(string base64)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(base64.Trim())); }
            catch (FormatException) { return ""; }
        }

        /// <summary>The address between angle brackets of "FROM:&lt;a@b&gt; SIZE=1" (or the first word).</summary>
        private static string Address(string text)
        {
            text = text.Trim();
            int open = text.IndexOf('<'), close = text.IndexOf('>');
            if (open >= 0 && close > open) return text.Substring(open + 1, close - open - 1).Trim();
            int space = text.IndexOf(' ');
            return space < 0 ? text : text.Substring(0, space);
        }

        private void Reset()
        {
            _from = null;
            _to.Clear();
        }

        /// <summary>Reads the message up to the line holding a single dot, removing the dot that starts any
        /// other line beginning with one (RFC 5321 4.5.2). Null if the connection closes first.</summary>
        private string ReadData()
        {
            var message = new StringBuilder();
            string line;
            while ((line = ReadLine()) != null)
            {
                if (line == ".") return message.ToString();
                if (line.StartsWith(".", StringComparison.Ordinal)) line = line.Substring(1);
                message.Append(line).Append("\r\n");
            }
            return null;
        }

        private string Store(string message)
        {
            var text = new StringBuilder();
            text.Append("X-Envelope-From: <").Append(_from).Append(">\r\n");
            foreach (string to in _to) text.Append("X-Envelope-To: <").Append(to).Append(">\r\n");
            text.Append("Received: from ").Append(_helo).Append(" by localhost (SMTP stand-in); ")
                .Append(DateTime.UtcNow.ToString("r")).Append("\r\n");
            text.Append(message);

            byte[] bytes = Raw.GetBytes(text.ToString());
            string stamp = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff");
            while (true)
            {
                string file = Path.Combine(_data, stamp + "-" + Interlocked.Increment(ref _counter) + ".eml");
                if (File.Exists(file)) continue;
                // Written under a temporary name and then renamed, so a reader never sees half a message.
                string temp = file + ".tmp";
                File.WriteAllBytes(temp, bytes);
                File.Move(temp, file);
                return file;
            }
        }

        /// <summary>One line without its CRLF (a bare LF also ends a line); null at the end of the stream.</summary>
        private string ReadLine()
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = _in.ReadByte();
                if (b < 0) return bytes.Count == 0 ? null : Raw.GetString(bytes.ToArray());
                if (b == '\n') break;
                bytes.Add((byte)b);
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r') bytes.RemoveAt(bytes.Count - 1);
            return Raw.GetString(bytes.ToArray());
        }

        private void Reply(string text)
        {
            byte[] bytes = Raw.GetBytes(text + "\r\n");
            _out.Write(bytes, 0, bytes.Length);
            _out.Flush();
        }
    }
}
