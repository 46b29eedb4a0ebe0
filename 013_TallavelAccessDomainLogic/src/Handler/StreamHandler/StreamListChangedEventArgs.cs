/*
 * Event payload that pairs a StreamListChange value with the entity identifier of the video source
 * it concerns; instances come only from Create and cannot be changed afterwards.
 */
using System;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler;

public class StreamListChangedEventArgs : EventArgs
{
    private StreamListChangedEventArgs(StreamListChange change, string videoSourceEntity)
    {
        Change           = change;
        VideoSourceEntity = videoSourceEntity;
    }

    public StreamListChange Change { get; }
    public string           VideoSourceEntity  { get; }

    public static StreamListChangedEventArgs Create(StreamListChange change, string videoSourceEntity) =>
        new(change, videoSourceEntity);

    public override string ToString() =>
        $"StreamList changed | {Change} | {VideoSourceEntity} |";
}
