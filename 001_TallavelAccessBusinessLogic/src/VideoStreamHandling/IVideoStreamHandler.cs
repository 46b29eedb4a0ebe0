/*
 * Live streams per system id and camera entity: request, look up or cancel one, flag call streams,
 * stop all, and listen for availability changes.
 */
namespace Tallavel.Access.BusinessLogic.VideoStreamHandling
{
    public interface IVideoStreamHandler
    {
        event Other.ItemEventHandler<LiveStream> LiveStreamVideoAvailabilityChanged;

        LiveStream RequestVideoStream(int systemId, string cameraEntity, bool callStream = false);

        LiveStream GetLiveStream(int systemId, string cameraEntity);

        bool CancelVideoStream(int systemId, string cameraEntity, out LiveStream videoStream, bool callStream = false);

        void StopAndCancelAllLiveStreams();

        void Reset();
    }
}
