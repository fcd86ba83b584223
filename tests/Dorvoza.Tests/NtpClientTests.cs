/*
 * Checks NtpClient against a UDP responder on loopback that plays an NTP server whose clock runs
 * 90 seconds ahead. The static NtpClient.Port is pointed at the responder's port before Connect.
 * The first test checks the first byte of the request and the offset the client derives from the
 * reply. The second test checks that a server which never answers makes GetData throw a
 * SocketException.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Dorvoza.Tests
{
    public class NtpClientTests
    {
        /// <summary>
        /// Writes a 64-bit big-endian NTP timestamp: whole seconds since 1900 in the high 32 bits
        /// and the fraction of a second scaled to 2³² in the low 32. Half a second, for example,
        /// gives a fraction of 0x80000000.
        /// </summary>
        private static void PutTimestamp(byte[] data, int offset, DateTime utc)
        {
            var ticks = (utc - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks;
            // The remainder is below 10⁷ ticks, so shifting it left by 32 stays under 2⁵⁷ and
            // cannot overflow a long.
            var value = ((ulong)(ticks / TimeSpan.TicksPerSecond) << 32) | (ulong)((ticks % TimeSpan.TicksPerSecond << 32) / TimeSpan.TicksPerSecond);
            for (int i = 0; i < 8; i++) data[offset + i] = (byte)(value >> (56 - 8 * i));
        }

        [Fact]
        public async Task ReportsTheServerClockLessTheLocalClock()
        {
            var ahead = TimeSpan.FromSeconds(90);
            using (var responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                // The timeout stops the responder's Receive from blocking the test forever if no
                // request arrives.
                responder.Client.ReceiveTimeout = 5000;
                var answer = Task.Run(() =>
                {
                    var client = new IPEndPoint(IPAddress.Any, 0);
                    var request = responder.Receive(ref client);
                    var reply = new byte[48];
                    reply[0] = 0x1C; // version 3, mode 4 (server)
                    // Offsets 32 and 40 hold the receive and transmit timestamps, and both are set
                    // 90 seconds ahead.
                    PutTimestamp(reply, 32, DateTime.UtcNow + ahead);
                    PutTimestamp(reply, 40, DateTime.UtcNow + ahead);
                    responder.Send(reply, reply.Length, client);
                    return request[0];
                });
                NtpClient.Port = ((IPEndPoint)responder.Client.LocalEndPoint).Port;
                var ntp = new NtpClient();
                ntp.Connect("127.0.0.1");
                var packet = ntp.GetData();

                // 0x1B means leap indicator 0, version 3 and mode 3, the client mode.
                Assert.Equal(0x1B, await answer);
                Assert.InRange(packet.DifferentTimeSpan.TotalSeconds, 89, 91);
                Assert.InRange((packet.ReceiveTimestamp - DateTime.UtcNow - ahead).TotalSeconds, -2, 1);
            }
        }

        [Fact]
        public void NoReplyThrows()
        {
            // The socket is bound but never replies, so GetData has no answer to read.
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                NtpClient.Port = ((IPEndPoint)silent.Client.LocalEndPoint).Port;
                var ntp = new NtpClient();
                ntp.Connect("127.0.0.1");
                Assert.Throws<SocketException>(() => ntp.GetData());
            }
        }
    }
}
