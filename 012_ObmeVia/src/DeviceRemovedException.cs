/*
 * Exception that carries only a caller-supplied message and adds no members.
 */
using System;

namespace ObmeVia
{
    public class DeviceRemovedException : System.Exception
    {
        public DeviceRemovedException(string message) : base(message)
        {
        }
    }
}
