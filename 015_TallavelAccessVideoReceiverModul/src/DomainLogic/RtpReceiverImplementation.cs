/*
 * Receives RTP over UDP for one video source on a fixed address and port, and feeds the packets
 * into a jitter buffer that the decoder reads. Start binds the socket and runs the receive loop on
 * a task; Stop cancels the loop, closes the socket and waits for the task. One lock guards the
 * socket, token source, task and disposed flag, and a non-null task marks the receiver as running.
 * After Dispose, Start throws and Stop does nothing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using GarriTor.Rtp;
using Ninject.Extensions.Logging;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    /// <summary>
    /// Listens on one UDP port while running. Datagrams that are not RTP are dropped; when the
    /// sender's SSRC changes, the stream starts anew and the jitter buffer is emptied.
    /// </summary>
    internal sealed class RtpReceiverImplementation : IRtpReceiver
    {
        /// <summary>
        /// Room for several frames of packets; the delay is how long a packet waits for missing
        /// earlier ones.
        /// </summary>
        private const int JitterBufferCapacity = 512;
        private static readonly TimeSpan JitterBufferDelay = TimeSpan.FromMilliseconds(50);

        private readonly object bolt_ = new object();
        private readonly ILogger logger_;
        private UdpClient udpClient_;
        private CancellationTokenSource cancellation_;
        private Task receiveTask_;
        private bool isDisposed_;

        public RtpReceiverImplementation(ILogger logger, string id, RtpReceiverConfig rtpReceiverConfig)
        {
            logger_ = logger;
            Id = id;
            LocalIpAddress = rtpReceiverConfig.LocalIpAddress;
            Port = rtpReceiverConfig.Port;
            // Packets are ordered by their RTP sequence number.
            JitterBuffer = new SmartJitterBuffer<RtpFrame>(frame => frame.SequenceNumber, JitterBufferCapacity,
                JitterBufferDelay);
        }

        public string Id { get; }

        public bool IsRunning
        {
            get
            {
                lock (bolt_)
                    return receiveTask_ != null;
            }
        }

        public SmartJitterBuffer<RtpFrame> JitterBuffer { get; }

        public IPAddress LocalIpAddress { get; }

        public int Port { get; }

        /// <summary>
        /// False when the port cannot be bound; true when running already.
        /// </summary>
        public bool Start()
        {
            lock (bolt_)
            {
                if (isDisposed_)
                    throw new ObjectDisposedException(nameof(RtpReceiverImplementation));

                // A second Start keeps the loop that is already running and reports success.
                if (receiveTask_ != null)
                    return true;

                try
                {
                    // If binding fails, every field stays null, so the receiver remains stopped
                    // and Start may be tried again.
                    udpClient_ = new UdpClient(new IPEndPoint(LocalIpAddress, Port));
                }
                catch (SocketException ex)
                {
                    logger_.Error(ex, "Receiver [{0}]: unable to listen on [{1}:{2}].", Id, LocalIpAddress, Port);
                    return false;
                }

                // Drops packets left over from an earlier run before new ones arrive.
                JitterBuffer.Clear();
                cancellation_ = new CancellationTokenSource();
                // The loop gets the client and the token as locals because Stop sets these fields
                // to null once the loop has ended.
                var client = udpClient_;
                var token = cancellation_.Token;
                receiveTask_ = Task.Run(() => ReceiveLoopAsync(client, token));

                logger_.Info("Receiver [{0}]: listening on [{1}:{2}].", Id, LocalIpAddress, Port);
                return true;
            }
        }

        public void Stop()
        {
            lock (bolt_)
            {
                if (receiveTask_ == null)
                    return;

                cancellation_.Cancel();
                // Closing the socket also ends a receive that is waiting for a datagram. Wait then
                // blocks, still under the lock, until the loop has returned.
                udpClient_.Dispose();
                receiveTask_.Wait();
                cancellation_.Dispose();
                JitterBuffer.Clear();

                udpClient_ = null;
                cancellation_ = null;
                receiveTask_ = null;

                logger_.Info("Receiver [{0}]: stopped listening on [{1}:{2}].", Id, LocalIpAddress, Port);
            }
        }

        public void Dispose()
        {
            Stop();

            lock (bolt_)
                isDisposed_ = true;
        }

        private Task ReceiveLoopAsync(UdpClient client, CancellationToken token)
        {
            // The three callbacks only log: a dropped datagram that is not RTP, a change of SSRC,
            // and a failure of the loop.
            return RtpUdpReceiver.ReceiveAsync(client, JitterBuffer, token,
                dropped => logger_.Trace("Receiver [{0}]: dropped {1} bytes from [{2}], not RTP.", Id, dropped.Buffer.Length, dropped.RemoteEndPoint),
                (oldSsrc, newSsrc) => logger_.Info("Receiver [{0}]: SSRC changed from [{1}] to [{2}], new stream.", Id, oldSsrc, newSsrc),
                ex => logger_.Error(ex, "Receiver [{0}]: receiving failed, receiver ends.", Id));
        }
    }
}
