/*
 * Event data for FenlarioKeyInput that pairs the key with its input value; because the constructor
 * is internal, code outside this assembly can build instances only through Create.
 */
using System;

namespace Tallavel.Access.FenlarioPlugin
{
    public class FenlarioKeyInputEventArgs : EventArgs
    {
        internal FenlarioKeyInputEventArgs(FenlarioKey fenlarioKey, bool value)
        {
            FenlarioKey = fenlarioKey;
            Value = value;
        }

        public FenlarioKey FenlarioKey { get; }

        public bool Value { get; }

        public static FenlarioKeyInputEventArgs Create(FenlarioKey fenlarioKey, bool value)
        {
            return new FenlarioKeyInputEventArgs(fenlarioKey, value);
        }
    }
}
