/*
 * Keeps one video stream per camera entity and keeps those streams in step with the camera list
 * pushed by the web-socket video service. Streams are requested by observation calls
 * (StartObservation/StopObservation) or by call-control messages, and each stream carries a call
 * flag and an observation flag; a stop request goes out only when both flags are cleared. The
 * camera list and the stream table are shared state guarded by one static lock. A stream asked for
 * before its camera is known is cached and completed when the camera is added to the list. Start
 * and stop requests go through the video service, and their returned ids are kept until the
 * matching response event arrives; camera updates then start, block, remove or restart the stream
 * according to its media info and state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.VideoReceiverModule;
using Tallavel.Access.VideoReceiverModule.DomainLogic;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.StreamHandler
{
    /// <summary>
    /// Video stream observation
    /// </summary>
    /// <observe cref="VideoService.VideoRequestResponseReceived"/>
    internal sealed class StreamHandlerImplementation : BaseHandler, IStreamHandler, IDisposable
    {
        #region Events to fire
        /// <summary>
        /// Added or removed stream (camera)
        /// </summary>
        public event EventHandler<StreamListChangedEventArgs> StreamListChanged;
        #endregion

        #region Properties

        /// <summary>
        /// Name of instance
        /// </summary>
        public override string DisplayName => nameof(IStreamHandler);
        #endregion

        #region Private fields

        /// <summary>
        /// Static, so one lock is shared by every instance of the class. It guards cameraList_ and
        /// activeStreams_ together so that check-then-act steps spanning both dictionaries stay
        /// consistent. C# lock is re-entrant on the same thread, so the nested locks taken by
        /// AddCamerasToList and TryGetPreferredStreamResolutionForCamera while the handlers already
        /// hold it do not deadlock.
        /// </summary>
        private static readonly object cameraListBolt_ = new object();
        /// <summary>
        /// Known cameras keyed by entity id, filled and pruned by the camera list retrieval and
        /// update handlers.
        /// </summary>
        private readonly ConcurrentDictionary<string, VideoSource> cameraList_ = new ConcurrentDictionary<string, VideoSource>();
        /// <summary>
        /// Streams keyed by camera entity. An entry may be a stream created by the short
        /// VideoStream.Create overload, before its camera was known, which AddCamerasToList later
        /// completes through Update.
        /// </summary>
        private readonly ConcurrentDictionary<string, VideoStream> activeStreams_ = new ConcurrentDictionary<string, VideoStream>();
        /// <summary>
        /// Outstanding start and stop requests keyed by the id the video service returned; each
        /// entry is removed when the matching response event arrives.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, VideoRequestContainer> requestContainerCache_ = new ConcurrentDictionary<Guid, VideoRequestContainer>();
        private readonly IVideoService videoService_;
        private readonly IVideoSourceFactory videoReceiverFactory_;
        /// <summary>
        /// Set by Dispose(bool) on its first run so that later calls return at once.
        /// </summary>
        private bool isDisposed_;
        #endregion

        #region Constructor

        /// <summary>
        /// Wires the handler to its inputs: call-control messages from the message manager and
        /// three events of the video service. The three video service handlers are detached again
        /// in Dispose.
        /// </summary>
        public StreamHandlerImplementation(
            ILogger logger,
            IWebSocketUserAgent webSocketUserAgent,
            IVideoSourceFactory videoReceiverFactory,
            IMessageManager messageManager,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons)
            : base(logger, dispatcher, sessionData, sharedData, appCommons)
        {
            videoService_ = webSocketUserAgent.VideoService;
            videoReceiverFactory_ = videoReceiverFactory;

            // Call-control messages drive the call flag of a stream, while
            // StartObservation/StopObservation drive the observation flag.
            messageManager.Subscribe<CallVideoStreamControlMessage>(this, OnCallVideoStreamControlMessageReceived);

            videoService_.VideoRequestResponseReceived += VideoService_VideoRequestResponseReceived;
            videoService_.CameraListUpdateReceived += VideoService_CameraListUpdateReceived;
            videoService_.CameraListRetrieved += VideoService_CameraListRetrieved;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// The receiver factory is cleaned first, then both dictionaries are emptied under the lock
        /// so no handler sees one cleared and the other not.
        /// </summary>
        public override void CleanUp()
        {
            videoReceiverFactory_.CleanUp();

            lock (cameraListBolt_)
            {
                activeStreams_.Clear();
                cameraList_.Clear();
            }

            base.CleanUp();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Init runs only when a client address is known and the factory either has no local
            // address or holds a different one, so repeated Initialize calls with the same session
            // address leave the factory alone.
            if (SessionData.ClientIpAddress is not null && (videoReceiverFactory_.LocalIpAddress is null || !Equals(videoReceiverFactory_.LocalIpAddress, SessionData.ClientIpAddress)))
            {
                // The same fixed arguments 20000 and 22000 are passed in CreateVideoStream.
                videoReceiverFactory_.Init(SessionData.ClientIpAddress, 20000, 22000);
            }
        }

        /// <summary>
        /// Start external call (observation)
        /// </summary>
        /// <param name="cameraEntity"></param>
        /// <param name="isObservable"></param>
        /// <returns></returns>
        public Result StartObservation(in string cameraEntity, in bool isObservable)
        {
            // Empty or null entities are rejected before any state changes.
            if (string.IsNullOrEmpty(cameraEntity))
            {
                return Result.Fail("Parameter [cameraEntity] must not be empty!");
            }

            Logger.Info("Requesting video from [{0}]", cameraEntity);
            // Passing false sets the observation flag of the stream. Ok is returned even when the
            // stream is only cached or blocked, because CreateVideoStream reports nothing back.
            CreateVideoStream(cameraEntity, false);

            return Result.Ok();
        }

        /// <summary>
        /// Stop external call (observation)
        /// </summary>
        /// <param name="cameraEntity"></param>
        /// <returns></returns>
        public Result StopObservation(in string cameraEntity)
        {
            if (string.IsNullOrEmpty(cameraEntity))
            {
                return Result.Fail("Parameter [cameraEntity] must not be empty!");
            }

            Logger.Info("Stopping video from [{0}]", cameraEntity);
            // Clears only the observation flag; the stream keeps running if its call flag is still
            // set.
            StopVideoRequest(cameraEntity, false);

            return Result.Ok();
        }

        /// <summary>
        /// Get video source associated with the given stream (camera dependent)
        /// </summary>
        /// <param name="cameraEntity"></param>
        /// <returns></returns>
        public Result<IVideoSource> GetVideoSourceForStream(string cameraEntity)
        {
            // Read under the lock so the lookup cannot interleave with CleanUpStream removing the
            // same entry.
            lock (cameraListBolt_)
            {
                if (!activeStreams_.TryGetValue(cameraEntity, out var stream))
                {
                    return Result.Fail<IVideoSource>($"No stream for camera [{cameraEntity} found");
                }

                // A ConcurrentDictionary accepts null values for reference types, so a hit can
                // still be null; both misses give the same failure.
                if (stream is null)
                {
                    return Result.Fail<IVideoSource>($"No stream for camera [{cameraEntity} found");
                }

                Logger.Trace("Stream for [{0}] camera available", cameraEntity);
                return Result.Ok(stream.VideoSource);
            }
        }
        #endregion

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Handlers are detached only when called with true; the disposed flag is set either way,
        /// so a second call does nothing.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            if (dispose)
            {
                if (videoService_ is not null)
                {
                    videoService_.VideoRequestResponseReceived -= VideoService_VideoRequestResponseReceived;
                    videoService_.CameraListUpdateReceived -= VideoService_CameraListUpdateReceived;
                    videoService_.CameraListRetrieved -= VideoService_CameraListRetrieved;
                }
            }

            isDisposed_ = true;
        }
        #endregion

        #region Event delegates
        /// <summary>
        /// Raised on the calling thread; callers invoke it after leaving the lock so subscribers do
        /// not run while the lock is held.
        /// </summary>
        private void OnStreamListChanged(StreamListChangedEventArgs e)
        {
            Logger.Debug("{0}", e);
            StreamListChanged?.Invoke(this, e);
        }
        #endregion

        #region Message delegates

        private void OnCallVideoStreamControlMessageReceived(CallVideoStreamControlMessage message)
        {
            Logger.Info("Call or porters camera video request received [{0}]", message);
            // Any request type other than StartRequest is treated as a stop. Both paths pass true,
            // so only the call flag of the stream changes.
            if (message.RequestType == VideoRequestType.StartRequest)
            {
                CreateVideoStream(message.CameraEntity, true);
            }
            else
            {
                StopVideoRequest(message.CameraEntity, true);
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Either updates an existing stream, caches a placeholder for an unknown camera, or builds
        /// a new stream and starts it or marks it Blocked. StreamListChanged is raised for a new
        /// stream and, in one case, for an existing one.
        /// </summary>
        private void CreateVideoStream(string cameraEntity, bool isCallStream)
        {
            // Unlike Initialize, the factory is re-initialized here only when its local address
            // equals IPAddress.Any and the client address is known and different.
            if (SessionData.ClientIpAddress is not null &&
                !Equals(videoReceiverFactory_.LocalIpAddress, SessionData.ClientIpAddress) &&
                Equals(videoReceiverFactory_.LocalIpAddress, System.Net.IPAddress.Any))
            {
                Logger.Debug("Initializing VideoReceiverFactory: [{0}]", SessionData.ClientIpAddress);
                videoReceiverFactory_.Init(SessionData.ClientIpAddress, 20000, 22000);
            }

            lock (cameraListBolt_)
            {
                // Existing entry: set the flag for this request kind, then decide whether a new
                // start request is needed. This branch returns before the common Added event.
                if (activeStreams_.TryGetValue(cameraEntity, out var videoStream))
                {
                    Logger.Debug("Stream for [{0}] already exists, updating the current stream.", cameraEntity);
                    UpdateVideoStreamType(videoStream, isCallStream, true);

                    // An observation stream whose stop is still pending becomes RestartRequired.
                    // When the camera later loses its media info, UpdateCamerasInList then
                    // requests a new start instead of removing the stream.
                    if (videoStream.IsObservationVideoStream && videoStream.StreamState == VideoStreamState.StopRequested)
                    {
                        videoStream.StreamState = VideoStreamState.RestartRequired;
                    }

                    Logger.Debug("Requested stream [{0}] is already in dictionary => [{1}]", cameraEntity, videoStream.ToDetailedString());
                    // CTI client: a Blocked stream that now carries both the call flag and the
                    // observation flag is started and announced as Added.
                    if (SessionData.IsCtiClient && videoStream.IsObservationVideoStream && videoStream.IsCallVideoStream && videoStream.StreamState == VideoStreamState.Blocked)
                    {
                        RequestVideoStreamStart(videoStream);
                        OnStreamListChanged(StreamListChangedEventArgs.Create(StreamListChange.Added, cameraEntity));
                    }
                    else if (!SessionData.IsCtiClient && videoStream.VideoSource is not null && !videoStream.IsRemoteStreamActive && videoStream.StreamState != VideoStreamState.StartRequested)
                    {
                        // Non-CTI client: a stream that has a video source but no remote data and
                        // no start pending is requested again.
                        Logger.Debug("Requested stream [{0}] is in list but no stream data is available, sending new request.", cameraEntity);
                        RequestVideoStreamStart(videoStream);
                    }

                    return;
                }

                // Fails for a camera not in cameraList_ and also for a known camera with no usable
                // resolution. Either way a placeholder stream is cached so that AddCamerasToList
                // can complete it, and no event is raised.
                if (!TryGetPreferredStreamResolutionForCamera(cameraEntity, out VideoSource videoSource, out var streamResolution))
                {
                    Logger.Warn("Unable to get resolution formation for the [{0}] camera, caching request.", cameraEntity);
                    // The porter's desk camera never gets a placeholder. Its source is built from
                    // session data rather than from the camera list, so AddCamerasToList would
                    // never complete it.
                    if (!Equals(cameraEntity, SessionData.PortersDeskCamera))
                    {
                        var stream = VideoStream.Create(SessionData.EntityId, false);
                        UpdateVideoStreamType(stream, isCallStream, true);
                        activeStreams_.TryAdd(cameraEntity, stream);
                    }

                    return;
                }

                // The receiver-side source is created by the factory for the camera; the stream
                // combines it with the camera entry and the chosen resolution.
                var vs = videoReceiverFactory_.CreateVideoSource(cameraEntity);
                var newStream = VideoStream.Create(videoSource, streamResolution, vs, SessionData.EntityId, false);
                Logger.Debug("Created video stream [{0}].", newStream);

                UpdateVideoStreamType(newStream, isCallStream, true);

                Logger.Debug("Current active streams: [{0}], adding stream [{1}]", activeStreams_.Count, newStream);
                activeStreams_.TryAdd(cameraEntity, newStream);

                // && binds tighter than ||, so a call stream always starts. An observation stream
                // starts only if its camera is observable and its status is neither
                // NoCameraConnected nor StreamFailSerious. For example, an observation request for
                // an observable camera with NoCameraConnected leaves the stream Blocked.
                if (isCallStream || videoSource.Observable && videoSource.Status != CameraStatus.NoCameraConnected && videoSource.Status != CameraStatus.StreamFailSerious)
                {
                    RequestVideoStreamStart(newStream);
                }
                else
                {
                    newStream.StreamState = VideoStreamState.Blocked;
                }
            }

            // Reached only when a new stream was added, and raised after the lock is released.
            OnStreamListChanged(StreamListChangedEventArgs.Create(StreamListChange.Added, cameraEntity));
        }

        /// <summary>
        /// Only the flag that matches the request kind changes. A camera watched and also in a call
        /// ends with both flags true, and stopping one leaves the other set.
        /// </summary>
        private void UpdateVideoStreamType(VideoStream videoStream, bool isCallStream, bool active)
        {
            if (isCallStream)
            {
                videoStream.IsCallVideoStream = active;
            }
            else
            {
                videoStream.IsObservationVideoStream = active;
            }

            Logger.Trace("Stream {0} updated", videoStream.ToDetailedString());
        }

        /// <summary>
        /// Callers hold the lock. A stream that is already active is left alone; otherwise the
        /// request is sent, the stream moves to StartRequested with RestartRequired cleared, and
        /// the request id is cached for the response handler.
        /// </summary>
        private void RequestVideoStreamStart(VideoStream videoStream)
        {
            if (videoStream.IsStreamActive)
            {
                Logger.Debug("Stream [{0}] already running.", videoStream.Entity);
                return;
            }

            var requestContainer = VideoRequestContainer.Create(VideoRequestType.StartRequest, videoStream);

            Logger.Info("Requesting [{0}]", videoStream.ToDetailedString());
            Guid requestId = videoService_.RequestVideoStart(videoStream.Entity, SessionData.ClientIpAddress, videoStream.Port, videoStream.Resolution);
            videoStream.StreamState = VideoStreamState.StartRequested;
            videoStream.RestartRequired = false;
            // TryAdd leaves an existing entry in place if the service hands out an id that is
            // already cached.
            requestContainerCache_.TryAdd(requestId, requestContainer);
            Logger.Debug("Video START request [{0}] for [{1}] sent.", requestId, videoStream);
        }

        /// <summary>
        /// Clears one flag and stops the stream only when neither flag is left. For example, a
        /// stream with both flags that gets an observation stop keeps its call flag, returns early
        /// and raises no event.
        /// </summary>
        private void StopVideoRequest(string cameraEntity, bool isCallStream)
        {
            lock (cameraListBolt_)
            {
                if (!activeStreams_.ContainsKey(cameraEntity))
                {
                    Logger.Warn("Requested stream [{0}] not in dictionary.", cameraEntity);
                    return;
                }

                var videoStream = activeStreams_[cameraEntity];
                UpdateVideoStreamType(videoStream, isCallStream, false);

                if (videoStream.IsCallVideoStream)
                {
                    Logger.Trace("Stream [{0}] is active call stream, skip stop stream.", cameraEntity);
                    return;
                }

                if (videoStream.IsObservationVideoStream)
                {
                    Logger.Trace("Stream [{0}] is active observation stream, skip stop stream.", cameraEntity);
                    return;
                }

                // A Blocked stream is removed at once without a stop request to the service.
                if (videoStream.StreamState == VideoStreamState.Blocked)
                {
                    Logger.Info("Stream is not active (blocked), remove without stop request possible for camera [{0}].", cameraEntity);
                    CleanUpStream(cameraEntity);
                }
                else
                {
                    // Otherwise a stop request is sent. The stream is dropped at once for a camera
                    // not in cameraList_, or for a camera with NoCameraConnected and no streams.
                    // Any other stream stays in StopRequested until UpdateCamerasInList sees the
                    // media info go and calls CleanUpStream.
                    StopVideoRequest(cameraEntity, videoStream);
                    if (!cameraList_.ContainsKey(cameraEntity))
                    {
                        Logger.Info("Removing stream of temporary camera [{0}].", cameraEntity);
                        CleanUpStream(cameraEntity);
                    }
                    else
                    {
                        var videoSource = cameraList_[cameraEntity];

                        if (videoSource.Status == CameraStatus.NoCameraConnected && !videoSource.Streams.Any())
                        {
                            Logger.Info("Removing stream that has not really been started before it ended for camera [{0}].", cameraEntity);
                            CleanUpStream(cameraEntity);

                        }
                        else
                        {
                            // This branch keeps the entry in activeStreams_ in StopRequested, yet
                            // the Removed event below is still raised.
                            Logger.Info("Camera [{0}] removal has been requested, but it landed here, stream [{1}]", cameraEntity, videoStream.ToDetailedString());
                        }
                    }
                }
            }

            // Every path that does not return early ends here, whether or not the entry was
            // actually removed.
            OnStreamListChanged(StreamListChangedEventArgs.Create(StreamListChange.Removed, cameraEntity));
        }

        /// <summary>
        /// Sends the stop and caches the request id without touching activeStreams_; each caller
        /// decides whether the entry is removed. The state is set to StopRequested before the
        /// request is sent.
        /// </summary>
        private void StopVideoRequest(string cameraEntity, VideoStream videoStream)
        {
            var requestContainer = VideoRequestContainer.Create(VideoRequestType.StopRequest, videoStream);

            videoStream.StreamState = VideoStreamState.StopRequested;
            Guid requestId = videoService_.RequestVideoStop(cameraEntity);
            requestContainerCache_.TryAdd(requestId, requestContainer);
            Logger.Debug("Video STOP request [{0}] for {1} sent.", requestId, videoStream);
        }

        /// <summary>
        /// Get the preferred stream resolution (needed for the video request).
        /// Only H.264 resolutions are considered (for the porter's desk camera all resolutions of the first porter's camera).
        /// The resolution with the highest non-negative difference is selected;
        /// if there is none, the resolution with the highest negative difference is selected.
        /// </summary>
        /// <param name="cameraId"></param>
        /// <param name="videoSource"></param>
        /// <param name="streamResolution">Resolution got from stream server</param>
        /// <returns></returns>
        private bool TryGetPreferredStreamResolutionForCamera(string cameraId, out VideoSource videoSource, out StreamResolution streamResolution)
        {
            // Works on an H.264-only set for list cameras, or on every resolution of the first
            // porter camera for the desk camera. It picks the highest non-negative Difference, or
            // the highest negative one if there is none. For example, differences {-3, 0, 5} give
            // 5, and {-4, -1} give -1. The lock is re-entrant, since CreateVideoStream already
            // holds it.
            lock (cameraListBolt_)
            {
                streamResolution = null;
                videoSource = null;
                var isPortersCamera = Equals(cameraId, SessionData.PortersDeskCamera);

                if (!cameraList_.ContainsKey(cameraId) && !isPortersCamera)
                {
                    return false;
                }

                if (!isPortersCamera)
                {
                    videoSource = cameraList_[cameraId];
                    // This default pick is kept only when the method returns false; a successful
                    // run overwrites it.
                    streamResolution = videoSource.Resolutions.FirstOrDefault(x => x.IsDefault);
                }

                StreamResolution[] streamResolutions;

                if (isPortersCamera)
                {
                    var porterCamera = SessionData.PortersCameras.FirstOrDefault();
                    videoSource = new VideoSource(porterCamera);
                    streamResolutions = porterCamera is null
                    || !porterCamera.Resolutions.Any()
                        ? Array.Empty<StreamResolution>()
                        : porterCamera.Resolutions;
                }
                else
                {
                    streamResolutions = videoSource.Resolutions.Where(x => x.Encoder == VideoEncoder.H264).ToArray();
                }

                // No candidate resolution means no start request can be built, so the caller
                // treats the camera as unknown.
                if (!streamResolutions.Any())
                {
                    return false;
                }

                var positiveDifferences = streamResolutions.Where(x => x.Difference >= 0).Select(x => x.Difference).ToArray();
                // Every Difference is either >= 0 or < 0, so with a non-empty set one branch
                // always sets this value and the First call below always finds a match.
                var selectedDifference = 0;

                if (positiveDifferences.Any())
                {
                    selectedDifference = positiveDifferences.Max();
                }
                else
                {
                    var negativeDifferences = streamResolutions.Where(x => x.Difference < 0).Select(x => x.Difference).ToArray();
                    if (negativeDifferences.Any())
                    {
                        selectedDifference = negativeDifferences.Max();
                    }
                }

                streamResolution = streamResolutions.First(x => x.Difference == selectedDifference);
                Logger.Debug("Camera [{0}] => using resolution [{1}].", cameraId, streamResolution);

                return true;
            }
        }

        /// <summary>
        /// Takes no lock itself; every caller in this class already holds cameraListBolt_. Removing
        /// the entry also releases the receiver sink registered under the video source id.
        /// </summary>
        private void CleanUpStream(in string cameraEntity)
        {
            if (!activeStreams_.ContainsKey(cameraEntity))
            {
                Logger.Warn("No stream [{0}] available in internal listing, unable to cleanup.", cameraEntity);
                return;
            }

            var videoStream = activeStreams_[cameraEntity];
            if (activeStreams_.TryRemove(cameraEntity, out var _))
            {
                Logger.Debug("Stream [{0}] removed from list", videoStream.ToDetailedString());
                var videoSource = videoStream.VideoSource;
                if (videoSource is not null)
                {
                    videoReceiverFactory_.ReleaseVideoSink(videoSource.Id);
                }
            }
            else
            {
                Logger.Warn("Unable to remove stream [{0}] from list.", videoStream.ToDetailedString());
            }
        }

        #endregion

        #region Websocket calls

        /// <summary>
        /// Runs on the video service's event without taking the lock. It only matches the response
        /// to its cached request, removes it and logs the outcome; the stream state is not changed
        /// here.
        /// </summary>
        private void VideoService_VideoRequestResponseReceived(object sender, RequestResponseEventArgs e)
        {
            Logger.Debug("Stream request [{0}] with response [{1}] received", e.RequestId, e.HasFailed ? "failed" : "succeeded");

            if (!requestContainerCache_.ContainsKey(e.RequestId))
            {
                Logger.Warn("StreamRequest [{0}] not found in cache", e.RequestId);
                return;
            }

            if (!requestContainerCache_.TryRemove(e.RequestId, out var requestContainer))
            {
                Logger.Warn("Unable to remove request [{0}] from cache", e.RequestId);
            }

            Logger.Info("Video request [{0}] for video source [{1}] has {2}!", requestContainer.RequestType, requestContainer.VideoStream.Entity, e.HasFailed ? "failed" : "succeeded");
        }

        /// <summary>
        /// A failed retrieval leaves the current list untouched. Otherwise the received list is
        /// compared with the current one by key: current {A, B} and received {B, C} give A removed,
        /// C added and B updated. The steps run in that order under the lock.
        /// </summary>
        private void VideoService_CameraListRetrieved(object sender, ItemListRetrievedEventArgs<VideoCamera> e)
        {
            if (e.HasFailed)
            {
                return;
            }

            Logger.Info("List with [{0}] cameras received.", e.RetrievedItems.Count);

            lock (cameraListBolt_)
            {
                var receivedDictionary = e.RetrievedItems.SafeToDictionary(x => x.EntityId, x => x);

                var removedVideoCameras = cameraList_.Keys.Except(receivedDictionary.Keys).ToArray();
                var addedVideoCameras = receivedDictionary.Keys.Except(cameraList_.Keys).ToArray();
                var updatedVideoCameras = receivedDictionary.Keys.Intersect(cameraList_.Keys).ToArray();

                RemoveCamerasFromList(removedVideoCameras);
                UpdateCamerasInList(receivedDictionary, updatedVideoCameras);
                AddCamerasToList(receivedDictionary, addedVideoCameras);
            }
        }

        /// <summary>
        /// An incremental change. An Add for a camera already known is applied as an update, so a
        /// repeated Add does not duplicate the entry. An unknown update type throws, and the lock
        /// statement releases the lock as the exception leaves.
        /// </summary>
        private void VideoService_CameraListUpdateReceived(object sender, CameraListUpdateReceivedEventArgs e)
        {
            lock (cameraListBolt_)
            {
                Logger.Debug("CameraListUpdate [{0}] received for camera [{0}]", e.Camera);

                switch (e.UpdateType)
                {
                    case CameraListUpdateType.Add:
                        if (cameraList_.ContainsKey(e.Camera.EntityId))
                        {
                            UpdateCamerasInList(new Dictionary<string, VideoCamera> {{e.Camera.EntityId, e.Camera}}, new[] {e.Camera.EntityId});
                        }
                        else
                        {
                            AddCamerasToList(new Dictionary<string, VideoCamera> {{e.Camera.EntityId, e.Camera}}, new[] {e.Camera.EntityId});
                        }

                        break;
                    case CameraListUpdateType.Remove:
                        RemoveCamerasFromList(new[] {e.Camera.EntityId});
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }
            }
        }
        #endregion

        #region Camera list handling
        /// <summary>
        /// Adds each new camera and marks it as a porter's camera if session data lists it. If a
        /// stream was already waiting for the camera (other than the porter's desk camera), it is
        /// completed with a resolution and a fresh receiver source and then requested. No
        /// StreamListChanged event is raised here.
        /// </summary>
        private void AddCamerasToList(IReadOnlyDictionary<string, VideoCamera> receivedList, IEnumerable<string> addedVideoCameraKeys)
        {
            foreach (var addedCameraKey in addedVideoCameraKeys)
            {
                var video = receivedList[addedCameraKey];
                if (!cameraList_.ContainsKey(addedCameraKey))
                {
                    Logger.Trace("Adding camera [{0}] to internal list", addedCameraKey);

                    var videoSource = new VideoSource(video);
                    if (SessionData.PortersCameras.Any(x => x.EntityId == addedCameraKey))
                    {
                        videoSource.IsPortersCamera = true;
                    }

                    cameraList_.TryAdd(addedCameraKey, videoSource);

                    if (!Equals(addedCameraKey, SessionData.PortersDeskCamera))
                    {
                        lock (cameraListBolt_)
                        {
                            if (!activeStreams_.TryGetValue(addedCameraKey, out var cachedVideoStream))
                            {
                                // continue inside the lock block releases the lock and moves on to
                                // the next key.
                                continue;
                            }

                            Logger.Debug("Cached stream for newly added camera [{0}] found", addedCameraKey);

                            // Needs the camera already in cameraList_, which is why TryAdd runs
                            // before this lookup.
                            if (!TryGetPreferredStreamResolutionForCamera(addedCameraKey, out var cachedVideoSource, out var cachedStreamResolution))
                            {
                                Logger.Warn("Unable to get resolution formation for the [{0}] camera.", addedCameraKey);
                                continue;
                            }

                            Logger.Debug("Updating cached stream [{0}] with required data.", addedCameraKey);
                            var vs = videoReceiverFactory_.CreateVideoSource(addedCameraKey);
                            cachedVideoStream.Update(cachedVideoSource, cachedStreamResolution, vs);
                            RequestVideoStreamStart(cachedVideoStream);
                        }
                    }
                }
                else
                {
                    Logger.Warn("Camera [{0}] marked for adding but already in list.", addedCameraKey);
                }
            }
        }

        /// <summary>
        /// The old media-info and observable values are saved before Update so that their changes
        /// can be detected. A camera without an active stream is only updated in the list.
        /// </summary>
        private void UpdateCamerasInList(IReadOnlyDictionary<string, VideoCamera> receivedDictionary, IEnumerable<string> updatedCameraKeyList)
        {
            foreach (var updatedCameraKey in updatedCameraKeyList)
            {
                if (!cameraList_.ContainsKey(updatedCameraKey) || !receivedDictionary.ContainsKey(updatedCameraKey))
                {
                    Logger.Warn("Camera [{0}] marked for updating but not found in one or both lists.", updatedCameraKey);
                    continue;
                }

                var camera = cameraList_[updatedCameraKey];
                var hasMediaInfoBefore = camera.HasMediaInfo;
                var observableBefore = camera.Observable;
                var updatedCamera = receivedDictionary[updatedCameraKey];

                camera.Update(updatedCamera);

                if (!activeStreams_.ContainsKey(updatedCameraKey))
                {
                    Logger.Debug("Update received for camera [{0}] but no active stream found.", updatedCameraKey);
                    continue;
                }

                var videoStream = activeStreams_[updatedCameraKey];

                // Media info newly arrived, or a porter's camera that has media info and is online
                // even if it had the info before. Either case starts the receiver and decoder
                // unless the stream lacks a source or is already running.
                if ((!hasMediaInfoBefore && camera.HasMediaInfo) || (camera.IsPortersCamera && camera.HasMediaInfo && camera.IsStreamCameraOnline))
                {
                    // Stream available from now, start VideoReceiver
                    if (videoStream.VideoSource is null)
                    {
                        Logger.Debug("Stream [{0}] has no video source yet.", updatedCameraKey);
                        continue;
                    }

                    if (videoStream.VideoSource.IsRunning)
                    {
                        Logger.Trace("RTP receiver and decoder of stream [{0}] already running", updatedCameraKey);
                        continue;
                    }

                    Logger.Info("Stream [{0}] has received the MediaInfo package, configuring/starting the decoder.", videoStream.Entity);
                    // The state is set to Running before Start, and the decoder configuration
                    // comes from the media info of the camera's first stream.
                    videoStream.StreamState = VideoStreamState.Running;
                    Logger.Trace("Starting RTP receiver and decoder of [{0}]", updatedCameraKey);
                    var decoderConfig = camera.Streams[0].MediaInfo.Convert();
                    videoStream.DecoderConfig = decoderConfig;
                    videoStream.Start();
                }
                else if (hasMediaInfoBefore && !camera.HasMediaInfo)
                {
                    // Media info lost: a Running stream is stopped and Blocked, a pending stop
                    // removes the entry, and a RestartRequired stream set by CreateVideoStream is
                    // requested again.
                    if (videoStream.StreamState == VideoStreamState.Running)
                    {
                        Logger.Trace("Stream [{0}] is now blocked.", videoStream.Entity);
                        videoStream.Stop();
                        videoStream.StreamState = VideoStreamState.Blocked;
                    }
                    else if (videoStream.StreamState == VideoStreamState.StopRequested)
                    {
                        CleanUpStream(updatedCameraKey);
                    }
                    else if (videoStream.StreamState == VideoStreamState.RestartRequired)
                    {
                        RequestVideoStreamStart(videoStream);
                    }
                }
                else if (!observableBefore && camera.Observable && videoStream.IsObservationVideoStream
                  && videoStream.StreamState != VideoStreamState.StartRequested)
                {
                    // The camera became observable again while the client still holds the
                    // observation flag, and no start is pending, so the stream is requested again.
                    Logger.Info("Stream [{0}] the stream has been stopped by the server, but the client wants the stream again.", videoStream.Entity);
                    RequestVideoStreamStart(videoStream);
                }
            }
        }

        /// <summary>
        /// Removes each camera from the list. A stream held for a call stays in activeStreams_. Any
        /// other stream is cleaned up, and if one existed a stop request is sent for it afterwards,
        /// using the object kept in streamToStop since the entry is already gone.
        /// </summary>
        private void RemoveCamerasFromList(IReadOnlyCollection<string> removedCameraKeyList)
        {
            foreach (var removedCameraKey in removedCameraKeyList)
            {
                if (!cameraList_.ContainsKey(removedCameraKey))
                {
                    Logger.Warn("Camera [{0}] marked for removal but no longer in list.", removedCameraKey);
                    continue;
                }

                if (!cameraList_.TryRemove(removedCameraKey, out _))
                {
                    Logger.Warn("Camera [{0}] marked for removal but could not be removed from list.", removedCameraKey);
                    continue;
                }

                Logger.Debug("Camera [{0}] has been removed, clean up any remaining streams.", removedCameraKey);
                VideoStream streamToStop = null;
                if (activeStreams_.TryGetValue(removedCameraKey, out var activeStream))
                {
                    streamToStop = activeStream;
                    if (streamToStop.IsCallVideoStream)
                    {
                        // A call stream outlives its camera entry; it is stopped later through
                        // StopVideoRequest once both flags are cleared.
                        continue;
                    }
                }

                CleanUpStream(removedCameraKey);
                if (streamToStop != null)
                {
                    StopVideoRequest(removedCameraKey, streamToStop);
                }
            }
        }
        #endregion
    }
}
