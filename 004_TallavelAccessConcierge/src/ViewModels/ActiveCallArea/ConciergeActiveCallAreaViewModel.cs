/*
 * Adds concierge camera and door-video forwarding to the shared active-call view model. The
 * constructor takes the porters function handler from the session container and subscribes to its
 * camera-properties event, which, like any change of video display control, re-raises every
 * computed property through UpdateProperties. The Available properties have no backing fields:
 * each read checks settings, session data and the states of SourceCall and TargetCall. The Active
 * properties are read straight from the handler. The two toggle commands call start or stop on the
 * handler, and the event subscription is released only when PageClosing runs with isShutDown true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.ViewModels.ActiveCallArea;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.VideoReceiverModule.Controls;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;

namespace Tallavel.Access.Concierge.ViewModels.ActiveCallArea
{
    public sealed class ConciergeActiveCallAreaViewModel : ActiveCallAreaViewModel
    {
        /// <summary>
        /// The handler owns camera and forwarding state; this view model only reads it and sends
        /// start/stop requests.
        /// </summary>
        readonly IPortersFunctionHandler portersFunctionHandler_;

        public ConciergeActiveCallAreaViewModel(
            ILogger logger,
            AppCommons appCommons,
            SessionData sessionData,
            SharedData sharedData,
            Dispatcher dispatcher,
            IMessageManager messageManager,
            ISessionContainer sessionContainer,
            IContextMenuFactory contextMenuFactory
        )
            : base(logger, appCommons, sessionData, sharedData, dispatcher, messageManager, sessionContainer, contextMenuFactory)
        {
            portersFunctionHandler_ = sessionContainer.GetPortersFunctionHandler();
            // Detached only in PageClosing during shutdown, so after an ordinary close the handler
            // still references this instance.
            portersFunctionHandler_.PortersCameraPropertiesUpdated +=
                PortersFunctionHandlerPortersCameraPropertiesUpdated;

            // The door-video command takes no parameter and acts on the current
            // SourceCall/TargetCall; the camera command acts on the CallViewModel passed as its
            // parameter.
            ToggleDoorVideoForwardingCommand = new SmartRelayCommand(OnToggleDoorVideoForwardingCommand);
            ToggleConciergeCameraCommand = new SmartRelayCommand<CallViewModel>(OnToggleConciergeCameraCommand);

            IsPanningMode = true;
        }

        public ICommand ToggleDoorVideoForwardingCommand { get; }
        public ICommand ToggleConciergeCameraCommand { get; }

        /// <summary>
        /// True only when HideHomeObservation is on, and then only if there is no source call or
        /// the source call is DoorToConcierge; false whenever the setting is off.
        /// </summary>
        public bool IsVideoLarge
        {
            get
            {
                if (SourceCall != null)
                {
                    return SharedData.AscSettings.HideHomeObservation &&
                           SourceCall.CallType == CallType.DoorToConcierge;
                }

                return SharedData.AscSettings.HideHomeObservation;
            }
        }

        /// <summary>
        /// Re-raises the change under "SourceCall" after the base setter so bindings re-read it;
        /// TargetCall below does the same.
        /// </summary>
        public override CallViewModel SourceCall {
            get => base.SourceCall;
            set
            {
                base.SourceCall = value;
                OnPropertyChanged("SourceCall");
            }
        }

        public override CallViewModel TargetCall {
            get => base.TargetCall;
            set
            {
                base.TargetCall = value;
                OnPropertyChanged("TargetCall");
            }
        }

        public bool IsConciergeCameraActive => portersFunctionHandler_.IsConciergeCameraActive;

        /// <summary>
        /// Returns false if the session has no concierge camera, EnableConciergeCamera is off, or
        /// AutoStartPortersCamera is on. Otherwise, the one call that counts must be a video sink
        /// in Connected or Transfered: the source when it is alone, the target when both calls
        /// exist. Example: source Connected and a sink, no target → true; the same source with a
        /// Ringing sink target → false.
        /// </summary>
        public bool IsConciergeCameraAvailable
        {
            get
            {
                if (!SessionData.HasConciergeCamera)
                {
                    return false;
                }


                if (!SharedData.AscSettings.EnableConciergeCamera)
                {
                    return false;
                }


                if (SharedData.AscSettings.AutoStartPortersCamera)
                {
                    return false;
                }

                if (SourceCall != null && TargetCall == null)
                {
                    if (!SourceCall.IsVideoSink)
                    {
                        return false;
                    }

                    if (SourceCall.State == CallViewModelState.Connected ||
                        SourceCall.State == CallViewModelState.Transfered)
                    {
                        return true;
                    }
                }

                if (SourceCall != null && TargetCall != null)
                {
                    if (!TargetCall.IsVideoSink)
                    {
                        return false;
                    }

                    if (TargetCall.State == CallViewModelState.Connected ||
                        TargetCall.State == CallViewModelState.Transfered)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// False whenever there is no source call.
        /// </summary>
        public override bool IsVideoCall => (SourceCall != null) && SourceCall.IsVideoDisplayAvailable;

        /// <summary>
        /// Distinct from IsConciergeCameraAvailable above: checks only EnableConciergeCamera and
        /// that both calls exist with the target Connected or Transfered; UpdateProperties raises
        /// both names.
        /// </summary>
        public bool IsConciergeCameraAvailAble
        {
            get
            {
                if (!SharedData.AscSettings.EnableConciergeCamera)
                {
                    return false;
                }

                return SourceCall != null && TargetCall != null &&
                        (TargetCall.State == CallViewModelState.Connected ||
                         TargetCall.State == CallViewModelState.Transfered);
            }
        }

        /// <summary>
        /// Requires the forwarding setting, both calls, a source that sends video and is Connected
        /// or Transfered, and a target that receives video. Example: a Connected video-source call
        /// with a Buzzed video-sink target → true; any target state outside the four listed below →
        /// false.
        /// </summary>
        public bool IsDoorVideoForwardingAvailable
        {
            get
            {
                if (!SharedData.AscSettings.EnableDoorVideoForwarding)
                {
                    return false;
                }

                if ((SourceCall == null) || (TargetCall == null))
                {
                    return false;
                }

                if (!SourceCall.IsVideoSource)
                {
                    return false;
                }

                if (!TargetCall.IsVideoSink)
                {
                    return false;
                }

                if ((SourceCall.State != CallViewModelState.Connected) &&
                    (SourceCall.State != CallViewModelState.Transfered))
                {
                    return false;
                }

                // Unlike the source, the target may also be Ringing or Buzzed.
                if ((TargetCall.State != CallViewModelState.Ringing) &&
                    (TargetCall.State != CallViewModelState.Transfered) &&
                    ((TargetCall.State != CallViewModelState.Connected)) &&
                    (TargetCall.State != CallViewModelState.Buzzed))
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsDoorVideoForwardingActive => portersFunctionHandler_.IsDoorVideoForwardingActive;

        public bool IsVideoFullScreen => SharedData.AscSettings.HideHomeObservation;
        public bool IsPanningMode { get; set; }

        /// <summary>
        /// The base close always runs; the handler event is detached only on shutdown.
        /// </summary>
        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);

            if (!isShutDown)
            {
                return;
            }

            if (portersFunctionHandler_ != null)
            {
                portersFunctionHandler_.PortersCameraPropertiesUpdated -=
                    PortersFunctionHandlerPortersCameraPropertiesUpdated;
            }
        }

        /// <summary>
        /// Without backing fields, computed properties notify only when raised here;
        /// base.UpdateProperties runs after them.
        /// </summary>
        protected override void UpdateProperties()
        {
            OnPropertyChanged("IsVideoLarge");
            OnPropertyChanged("IsConciergeCameraAvailAble");
            OnPropertyChanged("IsConciergeCameraActive");

            OnPropertyChanged("IsDoorVideoForwardingAvailable");
            OnPropertyChanged("IsDoorVideoForwardingActive");
            OnPropertyChanged("IsVideoFullScreen");
            OnPropertyChanged("IsConciergeCameraAvailable");
            base.UpdateProperties();
        }
        
        /// <summary>
        /// Properties are refreshed first; then the case depends on which of current and next is
        /// null. When both are null, or current equals next, nothing more happens.
        /// </summary>
        protected override void VideoDisplayControlUpdateRequested(VideoDisplayControl current,
            VideoDisplayControl next)
        {
            UpdateProperties();

            // For a source that sends video, its own stream is used; for a sink-only source, the
            // porters desk camera. If the lookup fails, next keeps whatever VideoSource it had.
            // With no source call, or one that neither sends nor receives video, next is cleared.
            if ((current == null) && (next != null))
            {
                Logger.Trace("Assigning new VideoDisplayControl, previous was null");

                if (SourceCall != null)
                {
                    if (SourceCall.IsVideoSource || SourceCall.IsVideoSink)
                    {
                        var result =
                            StreamHandler.GetVideoSourceForStream(SourceCall.IsVideoSource
                                ? SourceCall.VideoSourceEntity
                                : SessionData.PortersDeskCamera);

                        if (result.IsSuccess)
                        {
                            next.VideoSource = result.Value;
                        }

                        return;
                    }
                }

                next.VideoSource = null;

                return;
            }

            // The control is going away, so its stream is detached.
            if ((current != null) && (next == null))
            {
                Logger.Trace("Removing VideoDisplayControl assignment");
                current.VideoSource = null;

                return;
            }

            // The old control is always cleared, but next gets a stream only when the source call
            // sends video; unlike the first case, the desk camera is not used here.
            if ((current != null) && (!Equals(current,next)))
            {
                Logger.Trace("Update/replace VideoDisplayControl assignment");
                current.VideoSource = null;

                if ((SourceCall != null) && (SourceCall.IsVideoSource))
                {
                    var result = StreamHandler.GetVideoSourceForStream(SourceCall.VideoSourceEntity);

                    if (result.IsSuccess)
                    {
                        next.VideoSource = result.Value;
                    }
                }
            }
        }

        /// <summary>
        /// CTI clients return without calling the base forwarding at all. When an unattended
        /// transfer is not possible and door-video forwarding is active, forwarding is stopped
        /// first, and the calling thread then sleeps 75 ms before the base forwarding runs.
        /// </summary>
        protected override void ExecuteForwardingCommand()
        {
            if (SessionData.IsCtiClient)
            {
                return;
            }

            if (!CallHandler.CanUnattendedCallTransfer(SourceCall, TargetCall))
            {
                if (portersFunctionHandler_.IsDoorVideoForwardingActive)
                {
                    portersFunctionHandler_.StopDoorVideoForwarding(SourceCall, TargetCall);

                    System.Threading.Thread.Sleep(75);
                }
            }

            base.ExecuteForwardingCommand();
        }

        /// <summary>
        /// Acts only while CallHandler is Idle and both calls exist, choosing stop or start from
        /// the handler's current forwarding state. Failures are logged as warnings and change
        /// nothing here.
        /// </summary>
        void OnToggleDoorVideoForwardingCommand()
        {
            if (CallHandler.OperationMode != OperationMode.Idle ||
                SourceCall == null || TargetCall == null)
            {
                return;
            }

            if (portersFunctionHandler_.IsDoorVideoForwardingActive)
            {
                Logger.Info("Requesting stop of porters video for source '{0}' to target '{1}'", SourceCall, TargetCall);

                var result = portersFunctionHandler_.StopDoorVideoForwarding(SourceCall, TargetCall);
                if (result.IsFailure)
                {
                    Logger.Warn("Unable to stop Porters Video: '{0}'", result.Error);
                    return;
                }
            }
            else
            {
                Logger.Info("Requesting start of porters video for source '{0}' to target '{1}'", SourceCall, TargetCall);

                // Properties cannot be passed by ref, so copies are made; anything the handler
                // writes back to them is not copied to SourceCall or TargetCall.
                var sourceCall = SourceCall;
                var targetCall = TargetCall;
                var result = portersFunctionHandler_.StartDoorVideoForwarding(ref sourceCall, ref targetCall);
                if (result.IsFailure)
                {
                    Logger.Warn("Unable to start Porters Video: '{0}'", result.Error);
                    return;
                }
            }
        }

        /// <summary>
        /// Runs only while IsConciergeCameraAvailable holds for the current calls and a call is
        /// supplied, choosing stop or start from IsConciergeCameraActive. On success only
        /// IsVideoCall is raised here; the other properties refresh through UpdateProperties.
        /// </summary>
        void OnToggleConciergeCameraCommand(CallViewModel value)
        {
            if (!IsConciergeCameraAvailable)
            {
                return;
            }

            if (value == null)
            {
                return;
            }

            if (IsConciergeCameraActive)
            {
                Logger.Info("Requesting stop of porters camera for CVM '{0}'", value);

                var result = portersFunctionHandler_.StopConciergeCamera(value);
                if (result.IsFailure)
                {
                    Logger.Warn(result.Error);
                    return;
                }
            }
            else
            {
                Logger.Info("Requesting start of porters camera for CVM '{0}'", value);

                var result = portersFunctionHandler_.StartConciergeCamera(value);
                if (result.IsFailure)
                {
                    Logger.Warn(result.Error);
                    return;
                }
                else
                {
                    Logger.Info($"Porters Camera started.");
                }
            }

            OnPropertyChanged("IsVideoCall");
        }

        /// <summary>
        /// Any camera-property change from the handler refreshes every computed property.
        /// </summary>
        void PortersFunctionHandlerPortersCameraPropertiesUpdated(object sender, EventArgs e)
        {
            UpdateProperties();
        }
    }
}
