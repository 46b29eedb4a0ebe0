/*
 * Contract for creating video sources per camera entity on one local address; Init takes that
 * address and a port range, 20000 to 22000 by default, which the properties expose.
 */
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using System.Net;

namespace Tallavel.Access.VideoReceiverModule
{
    public interface IVideoSourceFactory
    {
        IPAddress LocalIpAddress { get; }

        int MinVideoPort { get; }

        int MaxVideoPort { get; }

        int CurrentVideoSourcesCount { get; }

        void Init(in IPAddress localIpAddress, in int minPort = 20000, in int maxPort = 22000);

        IVideoSource CreateVideoSource(string cameraEntity);

        void ReleaseVideoSink(string id);

        void CleanUp();
    }
}
