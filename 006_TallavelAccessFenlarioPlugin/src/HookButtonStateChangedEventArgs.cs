/*
 * Event data for HookButtonStateChanged that carries the off-hook button's value; the private
 * constructor makes Create the only way to build it.
 */
using System;

namespace Tallavel.Access.FenlarioPlugin
{
    public class HookButtonStateChangedEventArgs : EventArgs
    {
        private HookButtonStateChangedEventArgs(bool hookState)
        {
            HookState = hookState;
        }

        public bool HookState { get; }

        public static HookButtonStateChangedEventArgs Create(bool hookState)
        {
            return new HookButtonStateChangedEventArgs(hookState);
        }
    }
}
