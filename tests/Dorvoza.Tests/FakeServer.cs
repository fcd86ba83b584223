/*
 * Listens on a free loopback port and gives each accepted connection its own background thread.
 * That thread reads up to ten requests in a row and writes back whatever the callback returns. The
 * accept loop ends when Dispose stops the listener: AcceptTcpClient then throws, and the catch
 * swallows the exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Dorvoza.Tests
{
    /// <summary>
    /// A TCP server on 127.0.0.1 for the finder tests: answers each request (head and
    /// Content-Length body, HTTP or RTSP) with what answer returns; null closes the connection.
    /// </summary>
    sealed class FakeServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; Port reads the chosen port after Start.
        /// </summary>
        readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

        public FakeServer(Func<string, string> answer)
        {
            m_Listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = m_Listener.AcceptTcpClient();
                        // Background threads keep an open connection from holding the test process
                        // alive.
                        new Thread(() => Serve(client, answer)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public static string Reply(string status, string headers, string body)
        {
            // The length counts UTF-8 bytes, not characters; a body "é" gives 2. The status line
            // needs no CRLF, but every header line must end with one.
            return string.Format("{0}\r\n{1}Content-Length: {2}\r\n\r\n{3}", status, headers, Encoding.UTF8.GetByteCount(body), body);
        }

        static void Serve(TcpClient client, Func<string, string> answer)
        {
            using (client)
            {
                try
                {
                    client.ReceiveTimeout = 5000;
                    NetworkStream stream = client.GetStream();
                    // Allows up to ten request and reply rounds on one connection, so a client can
                    // repeat a request, for example after a 401.
                    for (int i = 0; i < 10; i++)
                    {
                        var head = new StringBuilder();
                        int b;
                        // Reads byte by byte up to the blank line, or until the stream ends. Each
                        // byte becomes the char with the same code, so non-ASCII bytes in the head
                        // are not decoded as UTF-8.
                        while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0) { head.Append((char)b); }
                        // An empty head means the client closed the connection.
                        if (head.Length == 0) { return; }
                        // Sends the interim reply before reading the body; a client that waits for
                        // it would otherwise hold the body back.
                        if (head.ToString().Contains("100-continue")) { Write(stream, "HTTP/1.1 100 Continue\r\n\r\n"); }
                        Match length = Regex.Match(head.ToString(), @"Content-Length:\s*(\d+)", RegexOptions.IgnoreCase);
                        // Without a Content-Length header the body is empty.
                        byte[] body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                        for (int read = 0, n; read < body.Length; read += n)
                        {
                            // Read may return fewer bytes than asked, so it loops until the body
                            // is full; 0 means the client closed early.
                            if ((n = stream.Read(body, read, body.Length - read)) <= 0) { return; }
                        }
                        // The callback sees the head plus the decoded body as one string.
                        string reply = answer(head + Encoding.UTF8.GetString(body));
                        // A null reply closes the connection.
                        if (reply == null) { return; }
                        Write(stream, reply);
                    }
                }
                catch (IOException) { }
            }
        }

        static void Write(Stream stream, string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            // Stops the listener, which makes the accept thread's blocking call throw and end the
            // loop.
            m_Listener.Stop();
        }
    }
}
