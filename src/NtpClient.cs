using System;
using System.Net;
using System.Net.Sockets;

namespace Dorvoza
{
    /// <summary>
    /// Asks an NTP server for its time with one SNTP request over UDP.
    /// </summary>
    public class NtpClient
    {
        /// <summary>
        /// The server's UDP port (tests point it at a responder on loopback).
        /// </summary>
        public static int Port { get; set; } = 123;

        private const int RECEIVE_TIMEOUT = 3000;

        private IPEndPoint m_Server;

        /// <summary>
        /// Resolves the server; an unknown host throws.
        /// </summary>
        public void Connect(string host)
        {
            m_Server = new IPEndPoint(Dns.GetHostAddresses(host)[0], Port);
        }

        /// <summary>
        /// Sends a request and returns the reply; no reply within the timeout throws.
        /// </summary>
        public NtpPacket GetData()
        {
            using (var udp = new UdpClient(m_Server.AddressFamily))
            {
                udp.Client.ReceiveTimeout = RECEIVE_TIMEOUT;
                var request = new byte[NtpPacket.SIZE];
                request[0] = 0x1B; // LI 0, version 3, mode 3 (client)
                var sent = DateTime.UtcNow;
                udp.Send(request, request.Length, m_Server);
                var remote = new IPEndPoint(IPAddress.Any, 0);
                var reply = udp.Receive(ref remote);
                return new NtpPacket(reply, sent, DateTime.UtcNow);
            }
        }
    }
}
