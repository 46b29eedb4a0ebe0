/*
 * Contract for a disposable headset component that is initialized, updated for the current device,
 * and reports headset actions through an event.
 */
using System;

namespace Tallavel.Access.BusinessLogic.HeadsetHandling
{
    public interface IHeadsetHandler : IDisposable
    {
        event EventHandler<HeadsetActionEventArgs> HeadsetActionDetected;

        bool AdvancedHeadsetAvailable { get; }

        bool HeadsetSupportEnabled { get; }

        void Init();

        void UpdateDevice();
    }
}
