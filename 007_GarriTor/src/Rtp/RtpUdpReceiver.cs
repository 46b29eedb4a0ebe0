using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace GarriTor.Rtp
{
    /// <summary>
    /// Receives RTP over UDP into a jitter buffer until cancelled. Datagrams that are not RTP are
    /// dropped; when the sender's SSRC changes, the stream starts anew and the buffer is emptied.
    /// </summary>
    public static class RtpUdpReceiver
    {
        /// <param name="dropped">Gets each datagram that is not RTP.</param>
        /// <param name="ssrcChanged">Gets the old and the new SSRC when a second sender takes over.</param>
        /// <param name="failed">Gets the socket error that ends the receiving.</param>
        public static async Task ReceiveAsync(UdpClient client, SmartJitterBuffer<RtpFrame> jitterBuffer, CancellationToken token,
                                              Action<UdpReceiveResult> dropped, Action<uint, uint> ssrcChanged, Action<SocketException> failed)
        {
            uint? ssrc = null;

            while (!token.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await client.ReceiveAsync(token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException ex)
                {
                    // An ICMP port unreachable of an earlier send shows up here on Windows; the
                    // socket stays usable.
                    if (ex.SocketErrorCode == SocketError.ConnectionReset)
                        continue;

                    failed(ex);
                    return;
                }

                var datagram = result.Buffer;
                if (!RtpFrame.TryParse(datagram, datagram.Length, out var frame))
                {
                    dropped(result);
                    continue;
                }

                if (ssrc != frame.Ssrc)
                {
                    if (ssrc != null)
                    {
                        ssrcChanged(ssrc.Value, frame.Ssrc);
                        jitterBuffer.Clear();
                    }

                    ssrc = frame.Ssrc;
                }

                jitterBuffer.Add(frame);
            }
        }
    }
}
