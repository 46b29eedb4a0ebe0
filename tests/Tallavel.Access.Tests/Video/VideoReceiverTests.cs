/*
 * Tests the video receiver module composed through its Ninject module on loopback UDP. Each test
 * gets its own factory, initialised in the constructor with a free port and that port plus 20.
 * StartSource creates a source and wires a picture handler that bumps the shared pictures_
 * counter. Send then fires hand-built RTP datagrams at the source's port, in the order the test
 * chooses. The jitter buffer test uses SmartJitterBuffer directly, without sockets. Dispose cleans
 * up the factory and closes the sending socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GarriTor.Rtp;
using Ninject;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.VideoReceiverModule;
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using Xunit;

namespace Tallavel.Access.Tests.Video
{
    /// <summary>
    /// Runs alone: the jitter buffer waits 50 ms for a missing packet, and pool threads held by other tests can delay
    /// the receive loop longer than that.
    /// </summary>
    [CollectionDefinition(nameof(VideoReceiverTests), DisableParallelization = true)]
    public class VideoCollection
    {
    }

    [Collection(nameof(VideoReceiverTests))]
    public class VideoReceiverTests : IDisposable
    {
        /// <summary>
        /// Sent in band by the first test and passed base64-encoded in the decoder config by the
        /// second.
        /// </summary>
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1F };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x3C, 0x80 };

        private readonly IVideoSourceFactory factory_;
        private readonly UdpClient sender_ = new UdpClient();
        /// <summary>
        /// Incremented with Interlocked from the picture handler, which runs off the test thread,
        /// and read by the tests.
        /// </summary>
        private int pictures_;

        public VideoReceiverTests()
        {
            // Composed as ClientHelper.InitKernel does it.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new VideoReceiverNinjectModule());
            factory_ = kernel.Get<IVideoSourceFactory>();

            // Binding to port 0 lets the OS choose a free port; the probe socket is disposed when
            // the constructor returns, so the number is free again.
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            factory_.Init(IPAddress.Loopback, port, port + 20);
        }

        [Fact]
        public void Reordered_and_fragmented_packets_become_frames_in_order()
        {
            // Width 4 and height 2 must match the picture size asserted in StartSource's handler.
            var source = StartSource(new DecoderConfig { Width = 4, Height = 2 }, out var twoPictures);
            var availabilityChanged = new ManualResetEventSlim();
            source.VideoAvailabilityChanged += (_, _) => availabilityChanged.Set();

            // Carries Sps and Pps, each preceded by a two-byte big-endian length of 4.
            var parameterSets = Rtp(10, 3000, false, [0x78, 0, 4, .. Sps, 0, 4, .. Pps]);
            var idrStart = Rtp(11, 3000, false, 0x7C, 0x85, 0xB8, 0x00);
            var idrMiddle = Rtp(12, 3000, false, 0x7C, 0x05, 0x01, 0x02);
            var idrEnd = Rtp(13, 3000, true, 0x7C, 0x45, 0x03, 0x04);
            // A new timestamp (6000 against 3000) makes this the second picture; the marker bit is
            // set on the last packet of each picture.
            var pSlice = Rtp(14, 6000, true, 0x41, 0x9A, 0x02);
            // Sequence numbers arrive as 12, 10, 13, 11, 14, so the receiver has to sort them back
            // into 10 to 14.
            Send(source, idrMiddle, parameterSets, idrEnd, idrStart, pSlice);

            // Without reordering the IDR fragments would break and only the P frame would decode.
            Assert.True(twoPictures.Wait(3000));
            Assert.True(availabilityChanged.IsSet);
            Assert.True(source.IsVideoAvailable);

            source.Stop();
            Assert.False(source.IsVideoAvailable);
        }

        [Fact]
        public void Datagram_that_is_not_rtp_is_dropped()
        {
            // No parameter sets are sent in band here, so the decoder has to take them from the
            // config.
            var config = new DecoderConfig { Width = 4, Height = 2, SequenceParameterSet = Convert.ToBase64String(Sps), PictureParameterSet = Convert.ToBase64String(Pps) };
            var source = StartSource(config, out _);

            var notRtp = Rtp(1, 1000, true, 0x65, 0x88, 0x80);
            notRtp[0] = 0x40; // version 1
            Send(source, notRtp, Rtp(2, 2000, true, 0x65, 0x88, 0x84));

            // Waits for the first picture, then allows 200 ms for a second one to appear if the
            // broken datagram was decoded after all.
            Assert.True(SpinWait.SpinUntil(() => pictures_ > 0, 3000));
            Thread.Sleep(200);
            Assert.Equal(1, pictures_);
        }

        [Fact]
        public void Second_source_gets_another_port_and_released_port_is_handed_out_again()
        {
            // Only the first source is started; the second shows that an unstarted source still
            // holds a port.
            var first = factory_.CreateVideoSource("cam-1");
            first.Start(new DecoderConfig());
            var second = factory_.CreateVideoSource("cam-2");
            Assert.NotEqual(first.Port, second.Port);

            factory_.ReleaseVideoSink(first.Id);
            var third = factory_.CreateVideoSource("cam-3");

            Assert.Equal(first.Port, third.Port);
            // Counts the second and third sources, since the first was released.
            Assert.Equal(2, factory_.CurrentVideoSourcesCount);
        }

        [Fact]
        public void Jitter_buffer_orders_across_wraparound_and_skips_a_lost_packet()
        {
            // The key selector is the number itself, and 20 ms is the wait for a missing entry.
            var buffer = new SmartJitterBuffer<ushort>(x => x, 16, TimeSpan.FromMilliseconds(20));
            foreach (var sequenceNumber in new ushort[] { 0, 65535, 3, 1 })
                buffer.Add(sequenceNumber);

            // 65535 comes before 0 across the wraparound; 2 never arrives, so 3 follows 1 once the
            // 20 ms wait runs out.
            foreach (var expected in new ushort[] { 65535, 0, 1, 3 })
            {
                // The 1000 ms timeout leaves plenty of room for the 20 ms skip.
                Assert.True(buffer.TryTake(out var taken, 1000));
                Assert.Equal(expected, taken);
            }

            Assert.False(buffer.Add(2)); // came after 3 was handed out
        }

        public void Dispose()
        {
            factory_.CleanUp();
            sender_.Dispose();
        }

        private IVideoSource StartSource(DecoderConfig config, out ManualResetEventSlim twoPictures)
        {
            var source = factory_.CreateVideoSource("cam-door1");
            var done = twoPictures = new ManualResetEventSlim();
            source.DisplayPictureRequested += (_, e) =>
            {
                // 4 × 2 pixels × 3 bytes = 24 bytes per picture.
                Assert.Equal(4 * 2 * 3, e.PictureMediaBuffer.Buffer.Count);
                e.PictureMediaBuffer.Buffer.TryUnlock();
                // Only the increment that reaches exactly 2 sets the event, so later pictures do
                // not touch it.
                if (Interlocked.Increment(ref pictures_) == 2)
                    done.Set();
            };
            source.Start(config);
            return source;
        }

        private void Send(IVideoSource source, params byte[][] datagrams)
        {
            foreach (var datagram in datagrams)
                sender_.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, source.Port));
        }

        private static byte[] Rtp(ushort sequenceNumber, uint timestamp, bool marker, params byte[] payload)
        {
            // A 12-byte header with no CSRC list or extension, followed by the payload.
            var packet = new byte[12 + payload.Length];
            // Version 2, with no padding, extension or CSRC count.
            packet[0] = 0x80;
            // The marker bit is the top bit of the second byte, and payload type 96 fills the low
            // seven bits.
            packet[1] = (byte)((marker ? 0x80 : 0) | 96);
            // The sequence number and timestamp are written big-endian, as the RTP header
            // requires.
            packet[2] = (byte)(sequenceNumber >> 8);
            packet[3] = (byte)sequenceNumber;
            packet[4] = (byte)(timestamp >> 24);
            packet[5] = (byte)(timestamp >> 16);
            packet[6] = (byte)(timestamp >> 8);
            packet[7] = (byte)timestamp;
            packet[11] = 7; // SSRC
            payload.CopyTo(packet, 12);
            return packet;
        }
    }
}
