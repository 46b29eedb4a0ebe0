using System;
using System.IO;

namespace GarriTor.Rtp
{
    /// <summary>
    /// Turns H.264 RTP payloads (RFC 6184: single NAL unit, STAP-A, FU-A) in sequence order into
    /// access units in Annex B form. A frame ends with the marker bit, or when the timestamp
    /// changes because the marked packet was lost.
    /// </summary>
    public sealed class H264Depacketizer
    {
        private const int StapA = 24;
        private const int FuA = 28;

        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        private readonly Action<byte[], int> accessUnitCompleted_;
        private readonly MemoryStream accessUnit_ = new MemoryStream();
        private readonly MemoryStream fragmentedNalUnit_ = new MemoryStream();
        private bool hasLastFrame_;
        private ushort lastSequenceNumber_;
        private uint lastTimestamp_;
        private bool isFragmentOpen_;

        /// <param name="accessUnitCompleted">Gets the buffer and its length; the buffer is reused
        /// after the call returns.</param>
        public H264Depacketizer(Action<byte[], int> accessUnitCompleted)
        {
            accessUnitCompleted_ = accessUnitCompleted;
        }

        public void Push(RtpFrame frame)
        {
            if (hasLastFrame_)
            {
                // A lost packet breaks the NAL unit being reassembled.
                if (frame.SequenceNumber != (ushort)(lastSequenceNumber_ + 1))
                    isFragmentOpen_ = false;

                if (frame.Timestamp != lastTimestamp_)
                    CompleteAccessUnit();
            }

            hasLastFrame_ = true;
            lastSequenceNumber_ = frame.SequenceNumber;
            lastTimestamp_ = frame.Timestamp;

            var payload = frame.Payload;

            if (payload.Length > 0)
            {
                var type = payload[0] & 0x1F;

                if (type == StapA)
                    ReadAggregationPacket(payload);
                else if (type == FuA)
                    ReadFragmentationUnit(payload);
                else if (type >= 1 && type <= 23)
                    AppendNalUnit(payload, 0, payload.Length);
                // STAP-B, MTAP, FU-B and reserved types are not used in this packetization mode.
            }

            if (frame.Marker)
                CompleteAccessUnit();
        }

        /// <summary>
        /// STAP-A: after the header byte, NAL units each behind a 16-bit size. A size that does
        /// not fit drops the rest of the packet.
        /// </summary>
        private void ReadAggregationPacket(byte[] payload)
        {
            var offset = 1;

            while (offset + 2 <= payload.Length)
            {
                var size = (payload[offset] << 8) | payload[offset + 1];
                offset += 2;

                if (size == 0 || offset + size > payload.Length)
                    return;

                AppendNalUnit(payload, offset, size);
                offset += size;
            }
        }

        /// <summary>
        /// FU-A: the NAL header is rebuilt from the indicator's F and NRI bits and the FU header's
        /// type. Fragments without their start are dropped.
        /// </summary>
        private void ReadFragmentationUnit(byte[] payload)
        {
            if (payload.Length < 2)
                return;

            var fuHeader = payload[1];

            if ((fuHeader & 0x80) != 0)
            {
                fragmentedNalUnit_.SetLength(0);
                fragmentedNalUnit_.WriteByte((byte)((payload[0] & 0xE0) | (fuHeader & 0x1F)));
                isFragmentOpen_ = true;
            }
            else if (!isFragmentOpen_)
            {
                return;
            }

            fragmentedNalUnit_.Write(payload, 2, payload.Length - 2);

            if ((fuHeader & 0x40) == 0)
                return;

            isFragmentOpen_ = false;
            AppendNalUnit(fragmentedNalUnit_.GetBuffer(), 0, (int)fragmentedNalUnit_.Length);
        }

        private void AppendNalUnit(byte[] data, int offset, int count)
        {
            accessUnit_.Write(StartCode, 0, StartCode.Length);
            accessUnit_.Write(data, offset, count);
        }

        private void CompleteAccessUnit()
        {
            // A fragmented NAL unit does not span frames.
            isFragmentOpen_ = false;

            if (accessUnit_.Length == 0)
                return;

            accessUnitCompleted_(accessUnit_.GetBuffer(), (int)accessUnit_.Length);
            accessUnit_.SetLength(0);
        }
    }
}
