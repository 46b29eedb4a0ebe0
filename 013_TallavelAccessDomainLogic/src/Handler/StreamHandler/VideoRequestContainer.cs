/*
 * Immutable pairing of a VideoRequestType with the VideoStream it applies to, built only through
 * Create.
 */
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler;

internal class VideoRequestContainer
{
    private VideoRequestContainer(VideoRequestType requestType, VideoStream videoStream)
    {
        RequestType = requestType;
        VideoStream = videoStream;
    }

    public VideoRequestType RequestType { get; }

    public VideoStream VideoStream { get; }

    /// <summary>
    /// The stream defaults to null, so VideoStream can be null for requests created without one
    /// even though the property is declared non-nullable.
    /// </summary>
    public static VideoRequestContainer Create(VideoRequestType requestType, VideoStream? videoStream = null)
    {
        return new VideoRequestContainer(requestType, videoStream);
    }
}
