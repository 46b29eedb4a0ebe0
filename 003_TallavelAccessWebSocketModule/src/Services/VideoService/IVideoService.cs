/*
 * Declares the video service contract and the enums for camera, stream and end point data. Callers
 * can subscribe to the camera list, have a camera stream to an IP address and port at a chosen
 * StreamResolution, stop that stream, or start and stop a porter's desk link between a camera and
 * a target. Each request returns a Guid, and outcomes arrive through the five events.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Text.Json.Serialization;

using Tallavel.Access.WebSocketModule.Scaffolding.Services.SerializationService.Converter;
using Tallavel.Access.WebSocketModule.Services.Common;


namespace Tallavel.Access.WebSocketModule.Services.VideoService
{
    /// <summary>
    ///  interface for video service
    /// </summary>
    public interface IVideoService : ICommonService
    {
        event EventHandler<ItemListRetrievedEventArgs<VideoCamera>> CameraListRetrieved;
        event EventHandler<RequestResponseEventArgs> PortersDeskRequestResponseReceived;
        event EventHandler<RequestResponseEventArgs> VideoRequestResponseReceived;
        event EventHandler<CameraListUpdateReceivedEventArgs> CameraListUpdateReceived;
        event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;

        Guid SubscribeCameraList();
        Guid UnsubscribeCameraList();
        /// <summary>
        /// The in modifier passes each argument as a read-only reference; for the string and the
        /// IPAddress only the reference is fixed, not the object.
        /// </summary>
        Guid RequestVideoStart(in string camera, in IPAddress targetAddress, in int targetPort, in StreamResolution requestedResolution);
        Guid RequestVideoStop(in string camera);
        Guid RequestStartPortersDesk(in string camera, in string target);
        Guid RequestStopPortersDesk(in string camera, in string target);
    }

    public enum CameraListUpdateType
    {
        Update = 0,
        Deleted = 1,
        /// <summary>
        /// Add, Remove and CameraRemoved are aliases: Add equals Update (0), and the other two
        /// equal Deleted (1), so a switch cannot hold separate cases for them and ToString on 1 may
        /// return any of the three names.
        /// </summary>
        Add = Update,
        Remove = Deleted,
        CameraRemoved = Deleted,
    }

    [JsonConverter(typeof(StringToCameraStatusEnumConverter))]
    public enum CameraStatus
    {
        /// <summary>
        /// None of the members has an explicit value, so Offline is 0 and StreamFailSerious is 6,
        /// and reordering the members renumbers them.
        /// </summary>
        Offline,
        Idle,
        Starting,
        Online,
        Call,
        NoCameraConnected,
        StreamFailSerious
    }

    public enum EncoderParameter
    {
        None,
        BaseLine,
        Main
    }

    [JsonConverter(typeof(DescribedEnumConverter<EndPointType>))]
    public enum EndPointType
    {
        [Description("local")]
        Local,
        [Description("porter")]
        Porter,
        /// <summary>
        /// This client's own end point, another name of Local.
        /// </summary>
        [Description("local")]
        Agent = Local
    }

    /// <summary>
    /// Uses the standard string enum converter, so values are written by member name, such as
    /// "Yes", instead of as numbers.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum NoneYesNo
    {
        None,
        Yes,
        No
    }

    [JsonConverter(typeof(DescribedEnumConverter<VideoEncoder>))]
    public enum VideoEncoder
    {
        [Description("unknown")]
        Unknown,
        [Description("h264")]
        H264,
        [Description("JPEG")]
        JPEG,
        [Description("MJPEG")]
        MJPEG
    }
}
