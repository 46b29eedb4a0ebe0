/*
 * Event data for FenlarioDeviceChanged: the connector passes removed true and added false when the
 * selected device is unplugged, and removed false and added true when that device is restored.
 */
using System;

namespace Tallavel.Access.FenlarioPlugin
{
    public class FenlarioDeviceChangedEventArgs : EventArgs
    {
        public FenlarioDeviceChangedEventArgs(bool fenlarioDeviceRemoved, bool fenlarioDeviceAdded)
        {
            FenlarioDeviceRemoved = fenlarioDeviceRemoved;
            FenlarioDeviceAdded = fenlarioDeviceAdded;
        }

        public bool FenlarioDeviceRemoved { get; }

        public bool FenlarioDeviceAdded { get; }

        public static FenlarioDeviceChangedEventArgs Create(bool fenlarioDeviceRemoved, bool fenlarioDeviceAdded)
        {
            return new FenlarioDeviceChangedEventArgs(fenlarioDeviceRemoved, fenlarioDeviceAdded);
        }
    }
}
