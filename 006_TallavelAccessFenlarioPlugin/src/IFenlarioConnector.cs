/*
 * Public contract of the connector, with events for device-list changes, selection changes, key
 * input and off-hook input, plus availability flags, the selected device and device operations.
 * Callers use Init to connect the application and Reset to detach the handlers and disconnect.
 */
using ObmeVia;
using System;
using System.Collections.Generic;

namespace Tallavel.Access.FenlarioPlugin
{
    public interface IFenlarioConnector
    {
        event EventHandler AvailableFenlarioDevicesChanged;

        event EventHandler<FenlarioDeviceChangedEventArgs> FenlarioDeviceChanged;

        event EventHandler<FenlarioKeyInputEventArgs> FenlarioKeyInput;

        event EventHandler<HookButtonStateChangedEventArgs> HookButtonStateChanged;

        bool IsJisAvailable { get; }

        bool IsJdsAvailable { get; }

        bool AutomaticLockStateHandling { get; set; }

        bool IsDeviceOffHook { get; }

        bool IsDeviceLocked { get; }

        IDevice FenlarioDevice { get; set; }

        IReadOnlyCollection<IDevice> AvailableFenlarioDevices { get; }

        void Init(Guid appGuid, string appName, Version version = null);

        void Reset();

        void LockDevice();

        void UnLockDevice();

        void SetHookState(bool hookState);
    }
}
