using System.Threading;

namespace GarriTor
{
    /// <summary>
    /// A reusable byte buffer. The producer locks it before handing it out and the consumer unlocks
    /// it once the bytes are copied; a locked buffer is not written again.
    /// </summary>
    public sealed class MediaBuffer
    {
        private int isLocked_;

        public MediaBuffer(int size)
        {
            Array = new byte[size];
        }

        public byte[] Array { get; }

        /// <summary>
        /// The number of valid bytes at the start of Array.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// False when the buffer is already locked.
        /// </summary>
        public bool TryLock()
        {
            return Interlocked.CompareExchange(ref isLocked_, 1, 0) == 0;
        }

        /// <summary>
        /// False when the buffer was not locked.
        /// </summary>
        public bool TryUnlock()
        {
            return Interlocked.CompareExchange(ref isLocked_, 0, 1) == 1;
        }
    }
}
