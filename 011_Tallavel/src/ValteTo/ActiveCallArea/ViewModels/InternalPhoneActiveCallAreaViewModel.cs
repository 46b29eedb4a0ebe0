/*
 * Runs the internal phone's call area. It works out what the area shows (Intercom, Video,
 * VideoLarge or None) from the source call's type and the call handler's selection mode. A change
 * of client view sets whether storey calls are displayed. If an image control is attached at that
 * moment, it also starts a two-step countdown. While the countdown runs, image control changes
 * bypass the base handling and attach the source call's live stream directly. A connected session
 * refreshes whether snapshots are enabled.
 */
using System;
using System.Windows.Markup;

using AutoMapper;

using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons.ActiveCallArea.ViewModels;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Logging;
using Tallavel.Access.VideoPlugin;
using Tallavel.Access.VideoPlugin.Controls;
using ValteTo.Other;


namespace ValteTo.ActiveCallArea.ViewModels
{
    public class InternalPhoneActiveCallAreaViewModel : ActiveCallAreaViewModel
    {
        private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

        private readonly ISessionHandler sessionHandler;
        /// <summary>
        /// Counts the image control changes still to be handled here rather than in the base. The
        /// client view handler sets it to 2 or 0, and each handled change lowers it by one.
        /// </summary>
        private int viewModeCounter;


        public InternalPhoneActiveCallAreaViewModel(
            IBusinessHandlerFactory businessHandlerFactory,
            IClientModeHandler clientModeHandler,
            IApplicationStateHandler applicationStateHandler,
            AppCommons appCommons)
            : base(applicationStateHandler, businessHandlerFactory, appCommons)
        {
            logger.Debug("Create InternalPhoneActiveCallAreaViewModel");

            if (clientModeHandler == null)
            {
                throw new ArgumentNullException(nameof(clientModeHandler));
            }

            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }


            // Removing before adding leaves at most one subscription of this handler on the event.
            clientModeHandler.ClientViewChangedEvent -= ClientModeHandler_ClientViewChangedEvent;
            clientModeHandler.ClientViewChangedEvent += ClientModeHandler_ClientViewChangedEvent;

            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.sessionHandler.SessionConnected -= this.SessionHandler_SessionConnected;
            this.sessionHandler.SessionConnected += this.SessionHandler_SessionConnected;
        }

        /// <inheritdoc />
        public override CallViewModel SourceCall => base.SourceCall;

        /// <inheritdoc />
        public override CallViewModel TargetCall => base.TargetCall;

        /// <inheritdoc />
        [DependsOn(nameof(SourceCall))]
        public override bool ActiveCallIsLarge
        {
            get
            {
                if (this.SourceCall == null)
                {
                    return false;
                }

                if (this.SourceCall.CallType.Equals(AccessCallType.DoorOpener))
                {
                    // Do not show video if another mode than "All Contacts" is selected
                    return this.CallHandler.CurrentMode.Equals(SelectionMode.AllContacts);
                }

                return false;
            }
        }

        /// <summary>
        /// Unlike ActiveCallIsLarge, this is true for any door opener call, whatever the selection
        /// mode.
        /// </summary>
        public override bool IsVideoLarge => this.SourceCall != null && this.SourceCall.CallType == AccessCallType.DoorOpener;

        public int WidgetSizeType
        {
            get
            {
                // Maps the widget height to a size code: 300 gives 1, 380 gives 2, and 236 or any
                // other height gives 0.
                switch (this.SettingsHandler.ApplicationSettings.WidgetSize.Height)
                {
                    case 300:
                        return 1;
                    case 380:
                        return 2;
                    case 236:
                    default:
                        return 0;
                }
            }
        }


        public override ActiveCallType ActiveCallType
        {
            get
            {
                // Traces: a door opener call in AllContacts mode gives VideoLarge, and a door
                // opener call in any other mode gives Video. An intercom call gives Intercom. No
                // call, or any other type, gives None.
                if (SourceCall == null || SourceCall.CallType != AccessCallType.DoorOpener)
                {
                    return (SourceCall?.CallType == AccessCallType.Intercom)
                        ? ActiveCallType.Intercom
                        : ActiveCallType.None;
                }
                else
                {
                    return !ActiveCallIsLarge
                        ? ActiveCallType.Video
                        : ActiveCallType.VideoLarge;
                }
            }
        }

        protected override void OnCallIsActivated()
        {
            base.OnCallIsActivated();
            // Once the base has activated the call, the handler's active call also becomes its
            // selected call.
            this.CallHandler.SelectedCall = this.CallHandler.ActiveCall;
        }

        protected override void OnImageControlChanged(VideoControl oldValue, VideoControl newValue)
        {
            // With no countdown pending, the base logic handles the control change.
            if (this.viewModeCounter == 0)
            {
                base.OnImageControlChanged(oldValue, newValue);
                return;
            }

            logger.Info("Updating video control with stream");
            // The decrement sits inside the log argument, which is evaluated before the call
            // whatever the log level. Example: 2 logs as 2 and leaves 1, then 1 leaves 0, and the
            // next change goes to the base.
            logger.Debug("...viewModeCounter: '{0}'", this.viewModeCounter--);

            // A control being removed gives up its decoder so it no longer shows the stream.
            if (newValue == null && oldValue != null)
            {
                oldValue.VideoDecoder = null;
            }

            // The new control only gets a decoder when a source call with video exists, and the
            // stream's availability sets VideoAvailability.
            if (newValue != null && this.SourceCall != null && this.SourceCall.HasVideo)
            {
                var videoStream = this.VideoStreamHandler.GetLiveStream(this.SourceCall.SystemId, this.SourceCall.CallFieldEntity);
                newValue.VideoDecoder = videoStream.VideoDecoder;
                this.VideoAvailability = videoStream.IsVideoAvailable
                    ? Tallavel.Access.BusinessLogic.VideoHandling.VideoAvailability.Available
                    : Tallavel.Access.BusinessLogic.VideoHandling.VideoAvailability.NotSupported;
            }
        }

        private void ClientModeHandler_ClientViewChangedEvent(
            object sender,
            ClientViewChangedEventArgs e)
        {
            logger.Info("Changing ASHT view mode to '{0}'", e.NewClientView);

            if (this.ImageControl != null)
            {
                // Arms the countdown only when a control is attached; with none attached, later
                // changes go straight to the base.
                this.viewModeCounter = 2;
                logger.Debug("Setting viewModeCounter...");
            }
            else
            {
                this.viewModeCounter = 0;
            }

            this.DisplayStoreyCalls = (e.NewClientView == ClientView.StoreyLarge);
        }

        private void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            // The value is copied, then change notification is raised explicitly for the binding.
            this.IsSnapshotEnabled = this.Commons.AllowSnapshots;
            this.OnPropertyChanged(nameof(IsSnapshotEnabled));
        }
    }
}
