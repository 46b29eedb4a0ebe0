/*
 * Tracks porters desk camera and door video forwarding functions in a concurrent dictionary keyed
 * by call id. It sends start and stop requests through the video service and applies the responses
 * to the stored entries and their call view models. The public Start and Stop methods check their
 * input, then register or look up an entry and send a request; the request id stored on the entry
 * is how the response handler finds it again. Camera functions share one local camera stream,
 * which is started for the first camera entry and stopped when the last one goes. Door video
 * forwarding pauses a camera on the same sink and resumes it on stop, and call list messages stop,
 * auto-start, pause or resume functions as calls change.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.VideoService;

namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    internal class PortersFunctionHandlerImplementation : MessageEnabledBaseHandler, IPortersFunctionHandler
    {
        private readonly IVideoService videoService_;
        /// <summary>
        /// Keyed by call id, so each call has at most one entry; TryAdd leaves an existing entry in
        /// place.
        /// </summary>
        private readonly ConcurrentDictionary<string, ActivePortersFunction> activeConciergeVideoFunctions_ = new ConcurrentDictionary<string, ActivePortersFunction>();

        public event EventHandler PortersCameraPropertiesUpdated;

        public PortersFunctionHandlerImplementation(
            ILogger logger,
            IWebSocketUserAgent webSocketUserAgent,
            IMessageManager messageManager,
            Dispatcher dispatcher,
            SessionData sessionData,
            SharedData sharedData,
            AppCommons appCommons) 
            : base(logger, dispatcher, sessionData, sharedData, appCommons, messageManager)
        {
            videoService_ = webSocketUserAgent.VideoService;

            // Responses to every start and stop request arrive through this event and are matched
            // to entries by request id.
            videoService_.PortersDeskRequestResponseReceived += VideoService__PortersDeskRequestResponseReceived;

            this.Subscribe<CallHandlerCallListUpdatedMessage>(CallHandlerCallListUpdatedMessageReceived);
        }

        public override string DisplayName => "IPortersFunctionHandler";

        /// <summary>
        /// True as soon as any camera entry is stored, even before the service has confirmed its
        /// start.
        /// </summary>
        public bool IsConciergeCameraActive => activeConciergeVideoFunctions_.Values.Any(x => x.ActiveType == ActivePortersFunctionType.Camera);
        public bool IsDoorVideoForwardingActive => activeConciergeVideoFunctions_.Values.Any(x => x.ActiveType == ActivePortersFunctionType.Video);

        /// <summary>
        /// Returns Ok once the request is sent; the camera becomes active on the call only when the
        /// response arrives.
        /// </summary>
        public Result StartConciergeCamera(CallViewModel target)
        {
            if (string.IsNullOrEmpty(SessionData.PortersDeskCamera))
                return Result.Fail($"Parameter [PortersDeskCamera] was empty.");

            if (target == null)
                return Result.Fail($"Parameter [target] was empty.");

            if (!target.IsVideoSink)
                return Result.Fail($"Call [{target}] cannot receive video.");

            if (string.IsNullOrEmpty(target.VideoSinkEntity))
                return Result.Fail($"Targets [VideoSinkEntity] was empty.");

            // Evaluated before the new entry is added. Otherwise the new entry would always count,
            // and the shared local stream would never be started.
            bool arePortersCameraServicesInactive = activeConciergeVideoFunctions_.Values.All(x => x.ActiveType != ActivePortersFunctionType.Camera);

            var activePortersFunction = CreateActivePortersFunction(target, ActivePortersFunctionType.Camera,
                SessionData.PortersDeskCamera, target.VideoSinkEntity);

            // The local stream is started only for the first camera user. If that fails, the entry
            // just added is removed so it does not count as an active camera.
            if (arePortersCameraServicesInactive && StartLocalPortersCameraStream().IsFailure)
            {
                // Remove own call as it could not be started at all
                activeConciergeVideoFunctions_.TryRemove(activePortersFunction.CallId, out _);
                return Result.Fail($"Start observation of camera [{SessionData.PortersDeskCamera}] failed.");
            }

            return RequestPortersFunctionStart(PortersFunctionRequestType.PortersCameraStart, activePortersFunction);
        }

        public Result StopConciergeCamera(CallViewModel target)
        {
            if (target == null)
                return Result.Fail($"Parameter [target] was empty.");

            // The entry is found by the call's id alone.
            var activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x => x.CallId == target.Id);

            if (activePortersFunction == null)
                return Result.Fail($"No active porters video function for the selected call.");

            // Other entries already waiting for a plain stop response are not counted, so a count
            // of 1 means this call is the last camera user and the local stream can be stopped.
            int existingPortersCameraFunctions =
                activeConciergeVideoFunctions_.Values.Count(x => x.ActiveType == ActivePortersFunctionType.Camera &&
                    (x == activePortersFunction || x.RequestType != PortersFunctionRequestType.PortersCameraStop ||
                     x.IsPortersCameraPausedChangeRequested || x.IsPortersCameraPaused));

            // Example: two camera entries, this one and another whose last request was a start,
            // count as 2 and the stream stays on. If the other has only a plain stop pending, the
            // count is 1 and the local stream is stopped before the request goes out.
            if (existingPortersCameraFunctions == 1 && StopLocalPortersCameraStream().IsFailure)
            {
                return Result.Fail($"Stop observation of camera [{SessionData.PortersDeskCamera}] failed.");
            }

            var result = RequestPortersFunctionStop(PortersFunctionRequestType.PortersCameraStop, activePortersFunction);
            // After the camera stop is sent, a video forwarding entry that targets the same sink
            // is sent a new start request, so door video shown on that sink comes back.
            if (TryGetActivePortersVideoFunction(target.VideoSinkEntity, out var pausedPortersVideoFunction))
            {
                Logger.Info("Found paused Porters Video function, resuming it...");
                if (RequestPortersFunctionStart(PortersFunctionRequestType.PortersVideoStart, pausedPortersVideoFunction).IsFailure)
                {
                    Logger.Warn("Failed to resume Porters Video for video [{0}]", target.VideoSinkEntity);
                }
            }

            return result;
        }

        /// <summary>
        /// Both calls are required. The source must supply video and the target must accept it.
        /// </summary>
        public Result StartDoorVideoForwarding(in CallViewModel source, in CallViewModel target)
        {
            if (source == null)
                return Result.Fail($"Parameter [source] was empty.");

            if (!source.IsVideoSource)
                return Result.Fail($"Source [{source}] is not a video source.");

            if (target == null)
                return Result.Fail($"Parameter [target] was empty.");

            if (!target.IsVideoSink)
                return Result.Fail($"Source [{source}] is not a video source.");

            // A camera already shown on the target sink is paused first. The entry receives a stop
            // marked as a pause, so it stays stored and can be resumed later.
            if (TryGetActivePortersCameraFunction(target.VideoSinkEntity, out var activePortersCameraFunction))
            {
                RequestPortersCameraPause(activePortersCameraFunction);
            }

            // The entry is keyed by the source call's id and forwards the source's video entity to
            // the target's sink.
            var activeFunction = CreateActivePortersFunction(source, ActivePortersFunctionType.Video,
                source.VideoSourceEntity, target.VideoSinkEntity);

            return RequestPortersFunctionStart(PortersFunctionRequestType.PortersVideoStart, activeFunction);
        }

        public Result StopDoorVideoForwarding(CallViewModel source, CallViewModel target)
        {
            if (source == null)
                return Result.Fail($"Parameter [source] was empty.");

            // The forwarding entry is found by the source call's id, the same key it was stored
            // under.
            var activeFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x => x.CallId == source.Id);

            if (activeFunction == null)
                return Result.Fail($"No active porters video function for the selected call.");

            // A camera paused on the target sink is resumed when the forwarding stops.
            if (TryGetActivePortersCameraFunction(target.VideoSinkEntity, out var activePortersCameraFunction))
            {
                RequestPortersCameraResume(activePortersCameraFunction);
            }

            return RequestPortersFunctionStop(PortersFunctionRequestType.PortersVideoStop, activeFunction);
        }

        /// <summary>
        /// Raised after every camera response, whether it was a plain start or stop or a pause or
        /// resume.
        /// </summary>
        protected virtual void OnPortersCameraPropertiesUpdated()
        {
            PortersCameraPropertiesUpdated?.Invoke(this, EventArgs.Empty);
        }

        public override void CleanUp()
        {
            base.CleanUp();
            // Only the stored entries are dropped; no stop requests are sent for them.
            activeConciergeVideoFunctions_.Clear();
        }

        public override void Initialize()
        {
            base.Initialize();
            activeConciergeVideoFunctions_.Clear();
        }

        /// <summary>
        /// If the call id already has an entry, TryAdd keeps the old one, and the new object
        /// returned here is not stored.
        /// </summary>
        private ActivePortersFunction CreateActivePortersFunction(CallViewModel callViewModel, ActivePortersFunctionType functionType, string source, string target)
        {
            var activePortersFunction = ActivePortersFunction.Create(callViewModel, functionType);
            activePortersFunction.VideoSource = source;
            activePortersFunction.VideoTarget = target;

            activeConciergeVideoFunctions_.TryAdd(callViewModel.Id, activePortersFunction);
            Logger.Debug("Created ActivePortersFunction [{0}]", activePortersFunction);

            return activePortersFunction;
        }

        /// <summary>
        /// Sends the request only when both entities are set. Ok means the request was sent, not
        /// that it succeeded. The service's returned id and the request type replace those on the
        /// entry, and the response handler keys on both.
        /// </summary>
        private Result RequestPortersFunctionStart(in PortersFunctionRequestType requestType, ActivePortersFunction activePortersFunction)
        {
            if (string.IsNullOrEmpty(activePortersFunction.VideoSource))
            {
                Logger.Warn("Parameter [{0}] was empty.", nameof(ActivePortersFunction.VideoSource));
                return Result.Fail($"Parameter [{nameof(ActivePortersFunction.VideoSource)}] was empty.");
            }

            if (string.IsNullOrEmpty(activePortersFunction.VideoTarget))
            {
                Logger.Warn("Parameter [{0}] was empty.", nameof(ActivePortersFunction.VideoTarget));
                return Result.Fail($"Parameter [{nameof(ActivePortersFunction.VideoTarget)}] was empty.");
            }

            Logger.Info("Sending porter function START request with source [{0}] and target [{1}]", activePortersFunction.VideoSource, activePortersFunction.VideoTarget);

            var videoSource = activePortersFunction.VideoSource;
            var videoTarget = activePortersFunction.VideoTarget;
            // The entities are copied into locals for the ref call, so any change the service
            // makes through them is not written back to the entry.
            var requestId = videoService_.RequestStartPortersDesk(ref videoSource,
                ref videoTarget);

            activePortersFunction.PortersRequestId = requestId;
            activePortersFunction.RequestType = requestType;

            Logger.Debug("Start PortersDesk request [{0}] sent.", requestId);
            return Result.Ok();
        }
        /// <summary>
        /// Same checks and bookkeeping as the start request. The request type passed in tells the
        /// response handler whether this stop is a plain stop or a pause.
        /// </summary>
        private Result RequestPortersFunctionStop(in PortersFunctionRequestType requestType, ActivePortersFunction activePortersFunction)
        {
            if (string.IsNullOrEmpty(activePortersFunction.VideoSource))
            {
                Logger.Warn("Parameter [{0}] was empty.", nameof(ActivePortersFunction.VideoSource));
                return Result.Fail($"Parameter [{nameof(ActivePortersFunction.VideoSource)}] was empty.");
            }

            if (string.IsNullOrEmpty(activePortersFunction.VideoTarget))
            {
                Logger.Warn("Parameter [{0}] was empty.", nameof(ActivePortersFunction.VideoTarget));
                return Result.Fail($"Parameter [{nameof(ActivePortersFunction.VideoTarget)}] was empty.");
            }

            Logger.Info("Sending porter function STOP request with source [{0}] and target [{1}]", activePortersFunction.VideoSource, activePortersFunction.VideoTarget);

            var videoSource = activePortersFunction.VideoSource;
            var videoTarget = activePortersFunction.VideoTarget;
            var requestId = videoService_.RequestStopPortersDesk(ref videoSource,
                ref videoTarget);

            activePortersFunction.PortersRequestId = requestId;
            activePortersFunction.RequestType = requestType;

            Logger.Debug("Stop PortersDesk request [{0}] sent.", requestId);
            return Result.Ok();
        }

        /// <summary>
        /// The response carries only a request id and a failure flag. The matching entry's last
        /// request type decides which handler applies the result.
        /// </summary>
        private void VideoService__PortersDeskRequestResponseReceived(object sender, RequestResponseEventArgs eventArgs)
        {
            Logger.Debug("PortersDesk request [{0}] has {1}!", eventArgs.RequestId, eventArgs.HasFailed ? "failed" : "succeeded");

            // Responses whose id matches no stored entry are ignored, for example when the entry
            // was removed or a newer request replaced its id.
            if (!TryGetActivePortersFunction(eventArgs.RequestId, out var activePortersFunction))
                return;

            switch (activePortersFunction.RequestType)
            {
                case PortersFunctionRequestType.PortersCameraStart:
                case PortersFunctionRequestType.PortersCameraStop:
                    HandlePortersCameraFunctionRequest(activePortersFunction, eventArgs.HasFailed);
                    break;

                case PortersFunctionRequestType.PortersVideoStart:
                case PortersFunctionRequestType.PortersVideoStop:
                    HandlePortersVideoFunctionRequest(activePortersFunction, eventArgs.HasFailed);
                    break;
            }
        }

        /// <summary>
        /// Start success means active and start failure means inactive. A stop always removes the
        /// entry, and the video stays marked active only if the stop failed.
        /// </summary>
        private void HandlePortersVideoFunctionRequest(ActivePortersFunction activePortersFunction, bool hasFailed)
        {
            bool isPortersVideoActive = false;

            if (activePortersFunction.RequestType == PortersFunctionRequestType.PortersVideoStart)
            {
                if (!hasFailed)
                    isPortersVideoActive = true;
            }
            else if (activePortersFunction.RequestType == PortersFunctionRequestType.PortersVideoStop)
            {
                activeConciergeVideoFunctions_.TryRemove(activePortersFunction.CallId, out _);

                isPortersVideoActive = true;
                if (!hasFailed)
                    isPortersVideoActive = false;
            }

            activePortersFunction.CallViewModel.PortersExtension.IsPortersVideoActive = isPortersVideoActive;
            Logger.Trace("PortersCamera should now be [{0}]", isPortersVideoActive ? "active" : "inactive");
        }

        /// <summary>
        /// Turns a camera response into either a pause-state change on the entry or an active-state
        /// change on the call, depending on whether a pause or resume was pending.
        /// </summary>
        private void HandlePortersCameraFunctionRequest(ActivePortersFunction activePortersFunction, bool hasFailed)
        {
            Logger.Trace("PortersCameraFunctionRequest result [{0}] has failed [{1}]", activePortersFunction, hasFailed);

            bool isCameraActive = false;

            if (activePortersFunction.RequestType == PortersFunctionRequestType.PortersCameraStart)
            {
                if (!hasFailed)
                    isCameraActive = true;

                Logger.Trace("PortersCameraStart request, camera is active [{0}]", isCameraActive);
            }
            else if (activePortersFunction.RequestType == PortersFunctionRequestType.PortersCameraStop)
            {
                // A stop sent as a pause keeps the entry so a later resume can restart it; a plain
                // stop removes it whatever the outcome.
                if (!activePortersFunction.IsPortersCameraPausedChangeRequested)
                {
                    Logger.Trace("PortersCameraStop request, camera [{0}] has been removed", activePortersFunction.CallId);
                    activeConciergeVideoFunctions_.TryRemove(activePortersFunction.CallId, out _);
                }

                // A failed stop leaves the camera counted as still active.
                isCameraActive = true;
                if (!hasFailed)
                    isCameraActive = false;

                Logger.Trace("PortersCameraStop request, camera is active [{0}]", isCameraActive);
            }

            // A pause or resume response only updates the entry: a paused stop that succeeded
            // gives active false and so paused true, and a resumed start that succeeded gives
            // paused false. The call's camera-active flag is not touched.
            if (activePortersFunction.IsPortersCameraPausedChangeRequested)
            {
                activePortersFunction.IsPortersCameraPausedChangeRequested = false;
                activePortersFunction.IsPortersCameraPaused = !isCameraActive;
            }
            else
            {
                activePortersFunction.CallViewModel.PortersExtension.IsPortersCameraActive = isCameraActive;
                Logger.Trace("PortersVideo should now be [{0}]", isCameraActive ? "active" : "inactive");
            }

            OnPortersCameraPropertiesUpdated();
        }

        /// <summary>
        /// The local camera is started by a message through the message manager, not through the
        /// video service. Ok means only that the message was sent.
        /// </summary>
        private Result StartLocalPortersCameraStream()
        {
            if (string.IsNullOrEmpty(SessionData.PortersDeskCamera))
                return Result.Fail($"Parameter [{SessionData.PortersDeskCamera}] was empty");

            Logger.Debug("Local camera stream required, sending video start request for camera [{0}]", SessionData.PortersDeskCamera);

            SendMessage(CallVideoStreamControlMessage.Create(this, VideoRequestType.StartRequest, SessionData.PortersDeskCamera));

            return Result.Ok();
        }

        private Result StopLocalPortersCameraStream()
        {
            if (string.IsNullOrEmpty(SessionData.PortersDeskCamera))
                return Result.Fail($"Parameter [{SessionData.PortersDeskCamera}] was empty");

            Logger.Debug("Local camera stream no longer required, sending video stop request for camera [{0}]", SessionData.PortersDeskCamera);

            SendMessage(CallVideoStreamControlMessage.Create(this, VideoRequestType.StopRequest, SessionData.PortersDeskCamera));

            return Result.Ok();
        }

        private void CallHandlerCallListUpdatedMessageReceived(CallHandlerCallListUpdatedMessage message)
        {
            Logger.Trace("CallHandler CallListUpdated message [{0}] received.", message.CallListUpdate);

            // Only Removed and Updated are handled; other update kinds are ignored.
            switch (message.CallListUpdate)
            {
                case CallListUpdate.Removed:
                    HandleCallViewModelRemovedMessage(message.CallViewModel);
                    break;
                case CallListUpdate.Updated:
                    HandleCallViewModelUpdateMessage(message.CallViewModel);
                    break;
            }
        }

        private void HandleCallViewModelRemovedMessage(CallViewModel messageCallViewModel)
        {
            // A call with neither a sink nor a source entity is skipped before any lookup.
            if (string.IsNullOrEmpty(messageCallViewModel.VideoSinkEntity) &&
                string.IsNullOrEmpty(messageCallViewModel.VideoSourceEntity))
            {
                Logger.Trace("Empty video entity, no porters function possible.");
                return;
            }

            // Collects at most two entries: the removed call's own entry, and the first entry
            // whose target or source equals the call's sink or source entity. Duplicates are
            // skipped.
            var activePortersFunctions = new System.Collections.Generic.List<ActivePortersFunction>();

            var activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x =>
                x.CallId == messageCallViewModel.Id);

            if (activePortersFunction != null) activePortersFunctions.Add(activePortersFunction);

            activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x =>
                x.VideoTarget == messageCallViewModel.VideoSinkEntity || x.VideoSource == messageCallViewModel.VideoSourceEntity);

            if (activePortersFunction != null && !activePortersFunctions.Contains(activePortersFunction)) activePortersFunctions.Add(activePortersFunction);

            if (!activePortersFunctions.Any())
            {
                Logger.Debug("No porters function for call active");
                return;
            }

            // Camera entries go through StopConciergeCamera with the removed call, so the shared
            // stream count and video resume logic run. Video entries only get a stop request.
            foreach (var function in activePortersFunctions)
            {
                if (function.ActiveType == ActivePortersFunctionType.Camera)
                {
                    StopConciergeCamera(messageCallViewModel);
                }
                else
                {
                    RequestPortersFunctionStop(PortersFunctionRequestType.PortersVideoStop, function);
                }
            }


        }

        /// <summary>
        /// Acts only when the session has a concierge camera, the call can receive video and the
        /// concierge camera is enabled in settings.
        /// </summary>
        private void HandleCallViewModelUpdateMessage(CallViewModel messageCallViewModel)
        {
            if (!SessionData.HasConciergeCamera)
                return;

            if (!messageCallViewModel.IsVideoSink)
                return;

            if (!SharedData.AscSettings.EnableConciergeCamera)
                return;

            // Auto-start applies to an online call that has no entry yet; the started request then
            // ends this update.
            if (SharedData.AscSettings.AutoStartPortersCamera &&
                messageCallViewModel.State == CallViewModelState.Online &&
                !activeConciergeVideoFunctions_.ContainsKey(messageCallViewModel.Id))
            {
                Logger.Info("Start PortersCamera automatically.");
                StartConciergeCamera(messageCallViewModel);
                return;
            }

            if (!activeConciergeVideoFunctions_.ContainsKey(messageCallViewModel.Id))
                return;

            var portersDeskFunction = activeConciergeVideoFunctions_[messageCallViewModel.Id];

            if (portersDeskFunction.ActiveType != ActivePortersFunctionType.Camera)
                return;

            // While a pause or resume is pending, further state changes are ignored until its
            // response clears the flag.
            if (portersDeskFunction.IsPortersCameraPausedChangeRequested)
                return;

            // A call put on hold pauses its running camera, and a paused camera resumes when the
            // call is online again. Other states change nothing.
            if (messageCallViewModel.State == CallViewModelState.OnHold && !portersDeskFunction.IsPortersCameraPaused)
            {
                RequestPortersCameraPause(portersDeskFunction);
                return;
            }

            if (messageCallViewModel.State == CallViewModelState.Online && portersDeskFunction.IsPortersCameraPaused)
            {
                RequestPortersCameraResume(portersDeskFunction);
            }
        }

        /// <summary>
        /// Matches on the id of the last request sent for each entry.
        /// </summary>
        private bool TryGetActivePortersFunction(Guid requestId, out ActivePortersFunction activePortersFunction)
        {
            activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x => x.PortersRequestId == requestId);

            return activePortersFunction != null;
        }

        /// <summary>
        /// Returns the first camera entry showing on the given sink entity, or false if there is
        /// none.
        /// </summary>
        private bool TryGetActivePortersCameraFunction(string targetVideoEntity, out ActivePortersFunction activePortersFunction)
        {
            activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x => x.ActiveType == ActivePortersFunctionType.Camera && x.VideoTarget == targetVideoEntity);

            return activePortersFunction != null;
        }

        /// <summary>
        /// Returns the first video forwarding entry sent to the given sink entity, or false if
        /// there is none.
        /// </summary>
        private bool TryGetActivePortersVideoFunction(string targetVideoEntity, out ActivePortersFunction activePortersFunction)
        {
            activePortersFunction = activeConciergeVideoFunctions_.Values.FirstOrDefault(x => x.ActiveType == ActivePortersFunctionType.Video && x.VideoTarget == targetVideoEntity);

            return activePortersFunction != null;
        }

        /// <summary>
        /// The pending flag is set before sending, so the response handler treats the stop as a
        /// pause and keeps the entry.
        /// </summary>
        private void RequestPortersCameraPause(ActivePortersFunction activePortersFunction)
        {
            activePortersFunction.IsPortersCameraPausedChangeRequested = true;
            if (RequestPortersFunctionStop(PortersFunctionRequestType.PortersCameraStop, activePortersFunction).IsFailure)
            {
                Logger.Warn("Unable to pause PortersCamera [{0}]", activePortersFunction);
                return;
            }

            Logger.Debug("PortersCamera is now paused [{0}]", activePortersFunction);
        }

        private void RequestPortersCameraResume(ActivePortersFunction activePortersFunction)
        {
            // Set before sending, so the start response only clears the paused flag instead of
            // changing the call's active state.
            activePortersFunction.IsPortersCameraPausedChangeRequested = true;

            if (RequestPortersFunctionStart(PortersFunctionRequestType.PortersCameraStart, activePortersFunction).IsFailure)
            {
                Logger.Warn("Unable to resume PortersCamera [{0}]", activePortersFunction);
                return;
            }

            Logger.Debug("PortersCamera is now running [{0}]", activePortersFunction);
        }

        /// <summary>
        /// The interface member forwards to the public method with the same parameters.
        /// </summary>
        Result IPortersFunctionHandler.StartDoorVideoForwarding(in CallViewModel source, in CallViewModel target)
        {
            return StartDoorVideoForwarding(in source, in target);
        }
    }
}
