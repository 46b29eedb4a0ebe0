using System;

namespace GarriTor.Rtp
{
    /// <summary>
    /// One received RTP packet (RFC 3550): the fixed header fields and the payload without
    /// CSRC list, header extension and padding.
    /// </summary>
    public sealed class RtpFrame
    {
        /// <summary>
        /// Size of the fixed RTP header.
        /// </summary>
        public const int HeaderSize = 12;

        private RtpFrame(bool marker, ushort sequenceNumber, uint timestamp, uint ssrc, byte[] payload)
        {
            Marker = marker;
            SequenceNumber = sequenceNumber;
            Timestamp = timestamp;
            Ssrc = ssrc;
            Payload = payload;
        }

        /// <summary>
        /// For video the last packet of a frame carries the marker.
        /// </summary>
        public bool Marker { get; }

        public ushort SequenceNumber { get; }

        public uint Timestamp { get; }

        public uint Ssrc { get; }

        public byte[] Payload { get; }

        /// <summary>
        /// False for anything that is not an RTP packet: shorter than the header, another version
        /// than 2, an RTCP packet on the same port (packet types 200-204), or CSRC list, header
        /// extension or padding that do not fit the datagram.
        /// </summary>
        public static bool TryParse(byte[] datagram, int count, out RtpFrame frame)
        {
            frame = null;

            if (datagram == null || count < HeaderSize || count > datagram.Length)
                return false;

            if (datagram[0] >> 6 != 2)
                return false;

            if (datagram[1] >= 200 && datagram[1] <= 204)
                return false;

            var headerLength = HeaderSize + 4 * (datagram[0] & 0x0F);

            if ((datagram[0] & 0x10) != 0)
            {
                if (count < headerLength + 4)
                    return false;

                var extensionWords = (datagram[headerLength + 2] << 8) | datagram[headerLength + 3];
                headerLength += 4 + 4 * extensionWords;
            }

            var paddingLength = 0;

            if ((datagram[0] & 0x20) != 0)
            {
                paddingLength = datagram[count - 1];

                if (paddingLength == 0)
                    return false;
            }

            var payloadLength = count - headerLength - paddingLength;

            if (payloadLength < 0)
                return false;

            var payload = new byte[payloadLength];
            Buffer.BlockCopy(datagram, headerLength, payload, 0, payloadLength);

            frame = new RtpFrame((datagram[1] & 0x80) != 0,
                (ushort)((datagram[2] << 8) | datagram[3]),
                (uint)((datagram[4] << 24) | (datagram[5] << 16) | (datagram[6] << 8) | datagram[7]),
                (uint)((datagram[8] << 24) | (datagram[9] << 16) | (datagram[10] << 8) | datagram[11]),
                payload);

            return true;
        }
    }
}
