/*
 * Builds RTP receivers from a config and video sources tied to a camera entity and an existing
 * receiver.
 */
namespace Tallavel.Access.VideoReceiverModule.DomainLogic
{
    internal interface IVideoDomainLogicFactory
    {
        IRtpReceiver CreateRtpReceiver(string id, RtpReceiverConfig rtpReceiverConfig);

        IVideoSource CreateVideoSource(string id, string cameraEntity, IRtpReceiver rtpReceiver);
    }
}
