/*
 * Contract the display controls consume: frames come through DisplayPictureRequested, and
 * availability changes through VideoAvailabilityChanged, after which IsVideoAvailable is read.
 */
using System;
using System.Net;

namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    public interface IVideoSource : IDisposable
    {
        event EventHandler<DisplayPictureRequestedEventArgs>? DisplayPictureRequested;

        event EventHandler? VideoAvailabilityChanged;

        string Id { get; }

        string CameraEntity { get; }

        bool IsRunning { get; }

        IPAddress LocalIpAddress { get; }

        int Port { get; }

        bool IsVideoAvailable { get; }

        void Start(DecoderConfig decoderConfig);

        void Stop();
    }
}
