using System;

namespace Dorvoza
{
    /// <summary>
    /// An SNTP reply with the local times the request left and the reply came.
    /// </summary>
    public class NtpPacket
    {
        public const int SIZE = 48;

        private static readonly DateTime EPOCH = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// When the server received the request (UTC).
        /// </summary>
        public DateTime ReceiveTimestamp { get; private set; }

        /// <summary>
        /// The server's clock less the local clock, the network delay taken out.
        /// </summary>
        public TimeSpan DifferentTimeSpan { get; private set; }

        public NtpPacket(byte[] data, DateTime sent, DateTime received)
        {
            ReceiveTimestamp = ToDateTime(data, 32);
            var transmit = ToDateTime(data, 40);
            DifferentTimeSpan = new TimeSpan(((ReceiveTimestamp - sent) + (transmit - received)).Ticks / 2);
        }

        /// <summary>
        /// A 64-bit NTP time stamp (seconds since 1900 and a fraction, big-endian).
        /// </summary>
        private static DateTime ToDateTime(byte[] data, int offset)
        {
            ulong seconds = 0, fraction = 0;
            for (int i = 0; i < 4; i++)
            {
                seconds = (seconds << 8) | data[offset + i];
                fraction = (fraction << 8) | data[offset + 4 + i];
            }
            return EPOCH.AddTicks((long)seconds * TimeSpan.TicksPerSecond + (long)(fraction * TimeSpan.TicksPerSecond >> 32));
        }
    }
}
