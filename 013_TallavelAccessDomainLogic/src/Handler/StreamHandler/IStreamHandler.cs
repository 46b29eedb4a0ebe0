using System;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.VideoReceiverModule.DomainLogic;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler;

/// <summary>
/// The video streams of cameras: observation streams the user starts and the streams of video
/// calls, each received into a video source of the video receiver.
/// </summary>
public interface IStreamHandler
{
    /// <summary>
    /// Raised when a stream was added or removed.
    /// </summary>
    event EventHandler<StreamListChangedEventArgs> StreamListChanged;

    Result StartObservation(in string cameraEntity, in bool isObservable);

    Result StopObservation(in string cameraEntity);

    Result<IVideoSource> GetVideoSourceForStream(string cameraEntity);
}
