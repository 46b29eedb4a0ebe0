/*
 * Wraps a decoder-side IVideoSource together with the camera (VideoSource) it shows and the user
 * entity it was opened for, exposing target address, port, resolution and flags to stream-handling
 * code. Create either binds a stream to a camera and source up front or makes an unbound cached
 * placeholder that Update binds later. The activity checks search the camera's CameraStream
 * endpoints for one whose EntityId equals the user entity, optionally narrowed to Agent or Porter
 * endpoints. Start and Stop drive the IVideoSource, and Dispose stops and disposes it at most
 * once.
 */
using System;
using System.Linq;
using System.Net;
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler
{
    internal sealed class VideoStream : IDisposable
    {
        #region Fields

        /// <summary>
        /// The user entity
        /// </summary>
        private readonly string userEntity_;

        /// <summary>
        /// The source camera
        /// </summary>
        private VideoSource? sourceCamera_;

        /// <summary>
        /// The is disposed
        /// </summary>
        private bool isDisposed_;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VideoStream"/> class.
        /// </summary>
        /// <param name="sourceCamera">The source camera.</param>
        /// <param name="streamResolution">The stream resolution.</param>
        /// <param name="videoSource">The video source.</param>
        /// <param name="userEntity">The user entity.</param>
        /// <param name="useHardwareAcceleration">If true hardware acceleration is used. Optional. If not specified no hardware acceleration is used</param>
        private VideoStream(
            VideoSource? sourceCamera,
            StreamResolution streamResolution,
            IVideoSource videoSource,
            string userEntity,
            bool useHardwareAcceleration)
        {
            // The nullable camera parameter serves the cached-stream Create overload, which passes
            // null for camera, resolution and source.
            sourceCamera_         = sourceCamera;
            Resolution            = streamResolution;
            VideoSource           = videoSource;
            userEntity_           = userEntity;
            UseHardwareAcceleration = useHardwareAcceleration;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Falls back to an empty string while no camera is bound, as on a cached stream before
        /// Update.
        /// </summary>
        public string Entity => sourceCamera_ != null ? sourceCamera_.EntityId : string.Empty ;

        /// <summary>
        /// -1 signals that no source is bound; otherwise the port is read from the IVideoSource on
        /// each access.
        /// </summary>
        public int Port => VideoSource?.Port ?? -1;

        public bool UseHardwareAcceleration { get; }

        public IPAddress Target => VideoSource != null ? VideoSource.LocalIpAddress : System.Net.IPAddress.None;

        public StreamResolution Resolution { get; private set; }

        public IVideoSource VideoSource { get; private set; }

        /// <summary>
        /// Handed to VideoSource.Start, so adjust it before Start is called.
        /// </summary>
        public DecoderConfig DecoderConfig { get; set; } = new DecoderConfig();

        public bool IsCallVideoStream { get; internal set; }

        public bool IsObservationVideoStream { get; internal set; }

        public VideoStreamState StreamState { get; set; }

        public bool RestartRequired { get; set; }

        public bool IsStreamActive
        {
            get
            {
                // No camera, a null stream list and an empty list all count as inactive.
                if (sourceCamera_?.Streams == null || !sourceCamera_.Streams.Any()) {
                    return false;
                }

                // True when any endpoint of any camera stream belongs to this stream's user
                // entity, whatever its type; with a single Porter endpoint for that entity, this
                // and IsPortersStreamActive are true while IsRemoteStreamActive is false.
                return sourceCamera_.Streams.Any(stream => stream.EndPoints.Any(x => x.EntityId == userEntity_));
            }
        }

        public bool IsRemoteStreamActive
        {
            get
            {
                if (sourceCamera_?.Streams == null || !sourceCamera_.Streams.Any()) {
                    return false;
                }

                // Same search as IsStreamActive, narrowed to Agent endpoints.
                return sourceCamera_.Streams.Any(stream => stream.EndPoints.Any(x =>
                                                                                    x.EntityId == userEntity_ &&
                                                                                    x.EndPointType ==
                                                                                    EndPointType.Agent));

            }
        }

        public bool IsPortersStreamActive
        {
            get
            {
                if (sourceCamera_?.Streams == null || !sourceCamera_.Streams.Any()) {
                    return false;
                }

                // Same search, narrowed to Porter endpoints.
                return sourceCamera_.Streams.Any(stream => stream.EndPoints.Any(x =>
                                                                                    x.EntityId == userEntity_ &&
                                                                                    x.EndPointType == EndPointType.Porter));
            }
        }

        /// <summary>
        /// Set only by the user-only Create overload and left unchanged by Update.
        /// </summary>
        public bool IsCachedStream { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the specified source camera.
        /// </summary>
        /// <param name="sourceCamera">The source camera.</param>
        /// <param name="streamResolution">The stream resolution.</param>
        /// <param name="videoSource">The video source.</param>
        /// <param name="userEntity">The user entity.</param>
        /// <param name="useHardwareAcceleration">if set to <c>true</c> [use hardware acceleration].</param>
        /// <returns></returns>
        public static VideoStream Create(
            VideoSource sourceCamera,
            StreamResolution streamResolution,
            IVideoSource videoSource,
            string userEntity,
            bool useHardwareAcceleration = false)
        {
            // Bound stream: camera, resolution and decoder source are all known at creation;
            // hardware acceleration defaults to off.
            return new VideoStream(sourceCamera, streamResolution, videoSource, userEntity, useHardwareAcceleration);
        }

        public static VideoStream Create(string userEntity, bool useHardwareAcceleration = false)
        {
            // Placeholder stream for a user before a camera is chosen; Update must attach camera,
            // resolution and source before Start or Stop, because both dereference VideoSource
            // directly.
            return new VideoStream(null, null, null, userEntity, useHardwareAcceleration) { IsCachedStream = true };
        }

        /// <summary>
        /// Starts this instance.
        /// </summary>
        public void Start()
        {
            // The IsRunning check keeps a repeated Start from restarting a source that is already
            // running.
            if (!VideoSource.IsRunning) {
                VideoSource.Start(DecoderConfig);
            }
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public void Stop()
        {
            VideoSource.Stop();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return $"[VideoStream Entity '{Entity}', Target '{Target}:{Port}', State '{StreamState}', Decoder '{VideoSourceId}' ]";
        }

        public string ToDetailedString()
        {
            return $"[VideoStream Entity '{Entity}', Target '{Target}:{Port}', State '{StreamState}', Decoder '{VideoSourceId}', IsCallStream '{IsCallVideoStream}', IsObservationStream '{IsObservationVideoStream}' ]";
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Rebinds this stream in place, for example to fill a cached stream; the previous
        /// IVideoSource is not stopped or disposed here, and IsCachedStream keeps its value.
        /// </summary>
        internal void Update(VideoSource sourceCamera, StreamResolution streamResolution, IVideoSource videoSource)
        {
            sourceCamera_ = sourceCamera;
            Resolution    = streamResolution;
            VideoSource   = videoSource;
        }

        /// <summary>
        /// Disposes the specified dispose.
        /// </summary>
        /// <param name="dispose">if set to <c>true</c> [dispose].</param>
        private void Dispose(bool dispose)
        {
            // Makes repeated Dispose calls do nothing.
            if (isDisposed_) {
                return;
            }

            // The source is stopped first, so it is no longer decoding when it is disposed.
            if (dispose && VideoSource != null)
            {
                VideoSource.Stop();
                VideoSource.Dispose();
            }

            // The flag is set even when no source was attached, so a Dispose after a later Update
            // leaves the newly assigned source alone.
            isDisposed_ = true;
        }

        /// <summary>
        /// 'unassigned' marks a stream without a decoder source in both string forms.
        /// </summary>
        private string VideoSourceId => VideoSource != null ? VideoSource.Id : "unassigned";

        #endregion
    }
}
