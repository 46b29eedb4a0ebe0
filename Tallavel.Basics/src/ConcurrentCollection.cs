namespace Tallavel.Basics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// A list that many threads may change and read at once: readers enumerate a snapshot.
    /// </summary>
    public class ConcurrentCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items_ = new List<T>();
        private readonly object lock_ = new object();

        public void Add(T item)
        {
            lock (lock_)
            {
                items_.Add(item);
            }
        }

        /// <summary>Removes every item that matches; returns how many were removed.</summary>
        public int Remove(Func<T, bool> match)
        {
            lock (lock_)
            {
                return items_.RemoveAll(x => match(x));
            }
        }

        public void Clear()
        {
            lock (lock_)
            {
                items_.Clear();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (lock_)
            {
                return ((IEnumerable<T>)items_.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
