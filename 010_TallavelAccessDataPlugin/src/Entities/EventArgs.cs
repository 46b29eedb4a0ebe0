using System;

namespace Tallavel.Access.DataPlugin.Entities
{
    /// <summary>
    /// EventArgs with a public Content property
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public EventArgs()
        {
        }

        /// <summary>
        /// Constructor to initialize Content property
        /// </summary>
        public EventArgs(T content)
            : this()
        {
            // The setter is protected, so only subclasses can change Content after construction.
            this.Content = content;
        }

        /// <summary>
        /// An implicit cast operator to wrap content objects
        /// </summary>
        /// <param name="item">The content to wrap</param>
        public static implicit operator EventArgs<T>(T item)
        {
            // Every conversion allocates a new wrapper, so passing a bare T builds one per call.
            return new EventArgs<T>(item);
        }

        /// <summary>
        /// The content of the event args
        /// </summary>
        public T Content { get; protected set; }
    }
}
