/*
 * Fixed-size ring buffer: Add writes at the next slot and wraps, so with length 3, adding a, b, c,
 * d leaves [d, b, c]. Buffer returns the slots in storage order, and Clear empties the slots
 * without moving the write position.
 */
using System;

namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    internal class CircularBuffer<T>
    {
        public CircularBuffer(int length)
        {
            buffer_ = new T[length];
            nextFree_ = 0;
        }

        public T[] Buffer => buffer_;

        public void Add(T o)
        {
            buffer_[nextFree_] = o;
            nextFree_ = (nextFree_ + 1) % buffer_.Length;
        }

        public void Clear()
        {
            for (int i = 0; i < buffer_.Length; i++)
            {
                buffer_[i] = default;
            }
        }

        private readonly T[] buffer_;
        private int nextFree_;
    }
}
