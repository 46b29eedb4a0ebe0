using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace GarriTor.Rtp
{
    /// <summary>
    /// Puts packets back into sequence number order. A packet is handed out at once when it is the
    /// one after the last handed out; otherwise the buffer waits up to the delay for the missing
    /// ones and then goes on with the lowest it holds. Sequence numbers wrap from 65535 to 0.
    /// </summary>
    public sealed class SmartJitterBuffer<T>
    {
        private readonly object sync_ = new object();
        private readonly Func<T, ushort> sequenceNumberOf_;
        private readonly int capacity_;
        private readonly long delayTicks_;

        /// <summary>
        /// Held items, ascending by sequence number.
        /// </summary>
        private readonly List<Entry> entries_ = new List<Entry>();

        private bool hasNext_;
        private ushort next_;

        /// <param name="sequenceNumberOf">Reads the sequence number of an item.</param>
        /// <param name="capacity">When more items are held, the lowest is dropped.</param>
        /// <param name="delay">How long an item waits for missing ones before it is handed out.</param>
        public SmartJitterBuffer(Func<T, ushort> sequenceNumberOf, int capacity, TimeSpan delay)
        {
            sequenceNumberOf_ = sequenceNumberOf;
            capacity_ = capacity;
            delayTicks_ = (long)(delay.TotalSeconds * Stopwatch.Frequency);
        }

        /// <summary>
        /// False for a duplicate and for an item older than the last one handed out.
        /// </summary>
        public bool Add(T item)
        {
            var sequenceNumber = sequenceNumberOf_(item);

            lock (sync_)
            {
                if (hasNext_ && Distance(sequenceNumber, next_) < 0)
                    return false;

                var index = entries_.Count;
                while (index > 0)
                {
                    var distance = Distance(sequenceNumber, entries_[index - 1].SequenceNumber);
                    if (distance == 0)
                        return false;
                    if (distance > 0)
                        break;
                    index--;
                }

                entries_.Insert(index, new Entry(sequenceNumber, item, Stopwatch.GetTimestamp()));

                if (entries_.Count > capacity_)
                    TakeFirst();

                Monitor.PulseAll(sync_);
                return true;
            }
        }

        /// <summary>
        /// Waits up to the timeout for the next item in order.
        /// </summary>
        public bool TryTake(out T item, int millisecondsTimeout)
        {
            var deadline = Stopwatch.GetTimestamp() + millisecondsTimeout * Stopwatch.Frequency / 1000;

            lock (sync_)
            {
                while (true)
                {
                    var now = Stopwatch.GetTimestamp();
                    var waitUntil = deadline;

                    if (entries_.Count > 0)
                    {
                        var oldestArrival = long.MaxValue;
                        foreach (var entry in entries_)
                            oldestArrival = Math.Min(oldestArrival, entry.Arrival);

                        if ((hasNext_ && entries_[0].SequenceNumber == next_) || now - oldestArrival >= delayTicks_)
                        {
                            item = TakeFirst();
                            return true;
                        }

                        waitUntil = Math.Min(deadline, oldestArrival + delayTicks_);
                    }

                    if (now >= deadline)
                    {
                        item = default;
                        return false;
                    }

                    Monitor.Wait(sync_, TimeSpan.FromSeconds((double)(waitUntil - now) / Stopwatch.Frequency));
                }
            }
        }

        /// <summary>
        /// Empties the buffer; the next item added starts a new sequence.
        /// </summary>
        public void Clear()
        {
            lock (sync_)
            {
                entries_.Clear();
                hasNext_ = false;
            }
        }

        /// <summary>
        /// a - b in 16-bit serial number arithmetic: 1 - 65535 is 2.
        /// </summary>
        private static int Distance(ushort a, ushort b)
        {
            return (short)(ushort)(a - b);
        }

        private T TakeFirst()
        {
            var first = entries_[0];
            entries_.RemoveAt(0);
            next_ = (ushort)(first.SequenceNumber + 1);
            hasNext_ = true;
            return first.Item;
        }

        private readonly struct Entry
        {
            public Entry(ushort sequenceNumber, T item, long arrival)
            {
                SequenceNumber = sequenceNumber;
                Item = item;
                Arrival = arrival;
            }

            public ushort SequenceNumber { get; }

            public T Item { get; }

            public long Arrival { get; }
        }
    }
}
