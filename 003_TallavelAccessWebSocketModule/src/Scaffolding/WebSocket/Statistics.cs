/*
 * Holds a client socket's message and byte counters, updated through Interlocked so the receive
 * loop and concurrent senders can add at the same time. Reads go through Interlocked.Read, so a
 * 64-bit counter is read whole even in a 32-bit process. Reset zeroes all four counters and moves
 * StartTime to now.
 */
namespace Tallavel.Access.WebSocketModule.Scaffolding.WebSocket
{
    using System;
    using System.Threading;

    /// <summary>
    /// Counts the messages and bytes a client socket has sent and received since StartTime. The
    /// client only counts while its EnableStatistics is set.
    /// </summary>
    internal class Statistics
    {
        private long receivedBytes_;
        private long receivedMessages_;
        private long sentBytes_;
        private long sentMessages_;

        public DateTime StartTime { get; private set; } = DateTime.Now;

        public long ReceivedBytes => Interlocked.Read(ref receivedBytes_);

        public long ReceivedMessages => Interlocked.Read(ref receivedMessages_);

        public long SentBytes => Interlocked.Read(ref sentBytes_);

        public long SentMessages => Interlocked.Read(ref sentMessages_);

        public void Reset()
        {
            Interlocked.Exchange(ref receivedBytes_, 0);
            Interlocked.Exchange(ref receivedMessages_, 0);
            Interlocked.Exchange(ref sentBytes_, 0);
            Interlocked.Exchange(ref sentMessages_, 0);
            // Each counter is zeroed on its own, so an add running concurrently may be counted
            // before or after the reset.
            StartTime = DateTime.Now;
        }

        internal void AddReceived(int bytes)
        {
            // Count and bytes are two separate operations, so a concurrent reader may see one
            // already raised and the other not yet.
            Interlocked.Increment(ref receivedMessages_);
            Interlocked.Add(ref receivedBytes_, bytes);
        }

        internal void AddSent(int bytes)
        {
            Interlocked.Increment(ref sentMessages_);
            Interlocked.Add(ref sentBytes_, bytes);
        }

        public override string ToString()
            => $"Since {StartTime}: received {ReceivedMessages} messages ({ReceivedBytes} bytes), sent {SentMessages} messages ({SentBytes} bytes)";
    }
}
