/*
 * Checks a decoder from the IDecoderFactory of VideoPluginModule: it takes a free UDP port and
 * decodes two RTP packets sent to it over loopback. The test also checks that it raises its
 * picture and availability events, that a second decoder cannot start on the taken port, and that
 * ReleaseAllDecoder stops it.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ninject;
using Ninject.Extensions.Logging.NLog4;
using Tallavel.Access.VideoPlugin;
using Xunit;

namespace Tallavel.Access.Tests.BusinessLogic
{
    /// <summary>
    /// Sharing the collection with the video receiver tests keeps xUnit from running them in
    /// parallel with these.
    /// </summary>
    [Collection(nameof(Video.VideoReceiverTests))]
    public class VideoPluginTests
    {
        [Fact]
        public void Decoder_receives_rtp_on_its_port_and_a_taken_port_throws()
        {
            // The program's extension scan loads VideoPluginModule; here it is loaded by hand.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new VideoPluginModule());
            var factory = kernel.Get<IDecoderFactory>();

            // Binding port 0 lets the system pick a free loopback port. The probe is then closed
            // so the decoder can bind that port.
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var endPoint = (IPEndPoint)probe.Client.LocalEndPoint;
            probe.Dispose();

            var decoder = factory.CreateNewDecoder();
            var available = new ManualResetEventSlim();
            var picture = new ManualResetEventSlim();
            decoder.VideoAvailabilityChanged += (_, _) => available.Set();
            // The decoded picture must hold 640 × 480 × 3 = 921,600 bytes. The handler unlocks the
            // buffer before signalling.
            decoder.PictureDecoded += (_, e) => { Assert.Equal(640 * 480 * 3, e.Picture.Buffer.Count); e.Picture.Buffer.TryUnlock(); picture.Set(); };
            decoder.Init(IPAddress.Loopback);
            decoder.Start(endPoint);
            Assert.True(decoder.IsActive);

            // A second stream on the same port fails as LiveStream expects, so it moves on.
            Assert.Throws<SocketException>(() => factory.CreateNewDecoder().Start(endPoint));

            using var sender = new UdpClient();
            // STAP-A with SPS and PPS, then an IDR slice closing the frame.
            byte[][] packets = { Rtp(1, false, 0x78, 0, 2, 0x67, 0x42, 0, 2, 0x68, 0xCE), Rtp(2, true, 0x65, 0x88, 0x84) };
            foreach (var packet in packets)
            {
                sender.Send(packet, packet.Length, endPoint);
            }

            Assert.True(picture.Wait(3000));
            Assert.True(available.IsSet && decoder.IsVideoAvailable);

            factory.ReleaseAllDecoder();
            Assert.False(decoder.IsActive);
        }

        private static byte[] Rtp(ushort sequence, bool marker, params byte[] payload)
        {
            // A 12-byte header, with the payload copied in right behind it.
            var packet = new byte[12 + payload.Length];
            packet[0] = 0x80;
            // The marker flag sits in the top bit of byte 1, next to 96. A marker gives 0x80 |
            // 0x60 = 0xE0; no marker gives 0x60.
            packet[1] = (byte)((marker ? 0x80 : 0) | 96);
            // The sequence number goes big-endian into bytes 2 and 3, so sequence 2 gives 0x00,
            // 0x02.
            packet[2] = (byte)(sequence >> 8);
            packet[3] = (byte)sequence;
            packet[7] = 90;
            packet[11] = 7;
            payload.CopyTo(packet, 12);
            return packet;
        }
    }
}
