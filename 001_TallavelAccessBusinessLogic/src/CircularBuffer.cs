/*
 * Fixed-size ring buffer. Add writes at nextFree and advances it modulo the length, overwriting
 * the oldest slot once the buffer is full. Buffer returns the backing array itself, in storage
 * order rather than insertion order.
 */
namespace Tallavel.Access.BusinessLogic
{
    /// <summary>
    /// Circular buffer for internal use
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal class CircularBuffer<T>
    {
        private readonly T[] buffer;
        private int nextFree;

        public CircularBuffer(int length)
        {
            this.buffer = new T[length];
            this.nextFree = 0;
        }

        public T[] Buffer
        {
            get
            {
                return this.buffer;
            }
        }

        public void Add(T o)
        {
            this.buffer[this.nextFree] = o;
            // With length 3, adds go to slots 0, 1 and 2, then to 0 again; Clear empties the slots
            // but leaves nextFree unchanged.
            this.nextFree = (this.nextFree + 1) % this.buffer.Length;
        }

        public void Clear()
        {
            for (int i = 0; i < this.buffer.Length; i++)
            {
                this.buffer[i] = default(T);
            }
        }
    }
}
