/*
 * Immutable event data pairing a single value with a flag telling whether it is valid; Create is a
 * shorthand for the constructor.
 */
using System;

namespace Tallavel.Access.DataPlugin.Entities
{
    public class GenericResultEventArgs<T> : EventArgs
    {
        public GenericResultEventArgs(bool isValid, T value)
        {
            this.IsValid = isValid;
            this.Value = value;
        }

        public bool IsValid { get; }

        public T Value { get; }

        public static GenericResultEventArgs<T> Create(bool isValid, T value) => new GenericResultEventArgs<T>(isValid, value);
    }
}
