using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Dorvoza
{
    /// <summary>
    /// Base of the camera finders. Find runs on the caller's thread and reports through the
    /// events; the IP finders also share the plain request and authentication code here.
    /// </summary>
    public abstract class Finder
    {
        public event FoundEventHandler Found;
        public event ProgressEventHandler Progress;
        public event BeginFindEventHandler Begin;
        public event EndFindEventHandler End;

        /// <summary>
        /// Camera account for the IP finders; empty, never null.
        /// </summary>
        public string User { get; set; } = "";
        public string Password { get; set; } = "";

        public virtual int Duty { get { return 0; } }
        public virtual int Work { get { return 0; } }

        /// <summary>
        /// Asks Find to stop before its next item.
        /// </summary>
        public virtual void Abort()
        {
            m_Aborted = true;
        }
        public abstract void Find();

        protected bool m_Aborted;

        protected void NotifyBegin()
        {
            Begin?.Invoke(this, EventArgs.Empty);
        }
        protected void NotifyProgress(int duty, int work, string name)
        {
            Progress?.Invoke(this, new ProgressEventArgs(duty, work, name));
        }
        protected void NotifyFound(FindResult result)
        {
            Found?.Invoke(this, new FoundEventArgs(result));
        }
        protected void NotifyEnd()
        {
            End?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Connects from the adapter's address to the location's host; port 0 or unset takes
        /// defaultPort.
        /// </summary>
        protected static TcpClient Connect(NetworkAdapter adapter, Uri location, int defaultPort)
        {
            TcpClient client = new TcpClient(new IPEndPoint(adapter.Address, 0));
            client.ReceiveTimeout = TIMEOUT;
            client.SendTimeout = TIMEOUT;
            try
            {
                if (!client.ConnectAsync(location.Host, (location.Port > 0) ? location.Port : defaultPort).Wait(TIMEOUT))
                {
                    throw new TimeoutException("connect " + location.Host);
                }
            }
            catch (Exception)
            {
                client.Close();
                throw;
            }
            return client;
        }

        /// <summary>
        /// Reads a status line and its header lines (HTTP or RTSP) and returns the status code, 0
        /// when there is none.
        /// </summary>
        protected static int ReadResponse(Stream stream, List<string> headers)
        {
            string[] status = ReadLine(stream).Split(' ');
            string line;
            while ((line = ReadLine(stream)).Length > 0)
            {
                headers.Add(line);
            }
            int code;
            return (status.Length > 1 && int.TryParse(status[1], out code)) ? code : 0;
        }

        /// <summary>
        /// The value of a header, null when absent; of several challenges the Digest one wins.
        /// </summary>
        protected static string Header(List<string> headers, string name)
        {
            string found = null;
            foreach (string header in headers)
            {
                int colon = header.IndexOf(':');
                if (colon > 0 && header.Substring(0, colon).Trim().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    string value = header.Substring(colon + 1).Trim();
                    if (found == null || value.StartsWith("Digest", StringComparison.OrdinalIgnoreCase)) { found = value; }
                }
            }
            return found;
        }

        /// <summary>
        /// The Authorization value answering a Basic or Digest (MD5, qop auth or none) challenge.
        /// </summary>
        protected static string Authorization(string challenge, string method, string uri, string user, string password)
        {
            if (!challenge.StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
            {
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            }
            var p = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(challenge, "(\\w+)=(\"([^\"]*)\"|[^,\\s]*)"))
            {
                p[m.Groups[1].Value] = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value;
            }
            string realm, nonce, qop, opaque;
            p.TryGetValue("realm", out realm);
            p.TryGetValue("nonce", out nonce);
            string ha1 = Md5(user + ":" + realm + ":" + password);
            string ha2 = Md5(method + ":" + uri);
            string auth = string.Format("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\"", user, realm, nonce, uri);
            if (p.TryGetValue("qop", out qop) && qop.Split(',').Any(q => q.Trim() == "auth"))
            {
                string cnonce = Guid.NewGuid().ToString("N");
                auth += string.Format(", qop=auth, nc=00000001, cnonce=\"{0}\", response=\"{1}\"", cnonce,
                    Md5(ha1 + ":" + nonce + ":00000001:" + cnonce + ":auth:" + ha2));
            }
            else
            {
                auth += string.Format(", response=\"{0}\"", Md5(ha1 + ":" + nonce + ":" + ha2));
            }
            if (p.TryGetValue("opaque", out opaque)) { auth += string.Format(", opaque=\"{0}\"", opaque); }
            return auth;
        }

        private static string ReadLine(Stream stream)
        {
            var line = new List<byte>();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// Milliseconds for a connect and for each read or write.
        /// </summary>
        protected const int TIMEOUT = 5000;
    }
}
