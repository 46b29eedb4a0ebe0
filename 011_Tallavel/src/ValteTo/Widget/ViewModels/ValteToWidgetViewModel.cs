/*
 * Widget page view model. It combines the provider's internal-phone call area with a call list and
 * a service panel made by the common factory. Opening the page subscribes to the call handler's
 * call-list updates, clears the selected contact and passes the opening on to the call area. Each
 * update copies the handler's active call and derives a simple call type. Disposing the page also
 * disposes the call area.
 */
using System;

using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.ServicePanel.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Other;
using ValteTo.ActiveCallArea.ViewModels;
using ValteTo.Root;


namespace ValteTo.Widget.ViewModels
{
    public class ValteToWidgetViewModel : PageViewModelBase
    {
        private readonly ICallHandler callHandler;

        #region Constructor (1x)

        /// <summary>
        /// Initializes a new instance of the <see cref="ValteToWidgetViewModel"/> class.
        /// </summary>
        public ValteToWidgetViewModel(
            ICommonViewModelFactory commonViewModelFactory,
            IBusinessHandlerFactory businessHandlerFactory,
            InternalPhoneActiveCallAreaProvider provider)
        {
            // All three arguments are checked before any is used, so a missing one throws before
            // any handler or child view model is created.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            if (commonViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(commonViewModelFactory));
            }

            // The handler is kept for the event subscription made in PageWillBeOpened and for
            // reading the active call on each update.
            this.callHandler = businessHandlerFactory.CreateCallHandler();

            this.ActiveCallArea = provider.RetrieveActiveCallAreaViewModel();
            this.CallList = commonViewModelFactory.CreateTallavelConnectCallListViewModel();
            this.ServicePanel = commonViewModelFactory.CreateServicePanelViewModel();
        }

        #endregion

        #region Properties (2x)

        #region ActiveCallType

        private ActiveCallType activeCallType;

        public ActiveCallType ActiveCallType
        {
            get
            {
                return this.activeCallType;
            }

            set
            {
                // Equal values return early, so bindings are only notified of real changes.
                if (this.activeCallType == value)
                {
                    return;
                }

                this.activeCallType = value;
                this.OnPropertyChanged(nameof(ActiveCallType));
            }
        }

        #endregion

        #region ActiveCall

        private CallViewModel activeCall;
        public CallViewModel ActiveCall
        {
            get
            {
                return this.activeCall;
            }

            set
            {
                // object.Equals accepts null on either side, so setting null twice raises no
                // notification.
                if (object.Equals(this.activeCall, value))
                {
                    return;
                }

                this.activeCall = value;
                this.OnPropertyChanged(nameof(ActiveCall));
            }
        }

        #endregion
        #endregion

        public InternalPhoneActiveCallAreaViewModel ActiveCallArea { get; set; }

        public TallavelConnectCallListViewModel CallList { get; set; }

        #region DisplayName

        /// <inheritdoc/>
        public override string DisplayName => nameof(ValteToWidgetViewModel);

        #endregion

        public ServicePanelViewModel ServicePanel { get; }

        #region  Methods (4x)

        #region Public methods (2x)

        /// <inheritdoc/>
        public override void PageWillBeOpened()
        {
            // Removing first means repeated page openings leave a single subscription.
            this.callHandler.CallListUpdated -= this.CallHandlerCallListUpdated;
            this.callHandler.CallListUpdated += this.CallHandlerCallListUpdated;
            this.callHandler.SelectedContact = null;
            // ActiveCallArea has a public setter and may be null, hence the conditional call.
            this.ActiveCallArea?.PageWillBeOpened();

            base.PageWillBeOpened();
        }

        /// <inheritdoc/>
        public override bool IsValid()
        {
            // The page never reports itself invalid.
            return true;
        }

        #endregion

        #region Protected methods (1x)

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a dispose from code releases the call area; a finalizer pass skips it.
                this.ActiveCallArea?.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Private methods (1x)
        private void CallHandlerCallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            this.ActiveCall = this.callHandler.ActiveCall;

            // Without an active call, ActiveCall becomes null but ActiveCallType keeps its last
            // value.
            if (this.ActiveCall == null)
            {
                return;
            }

            // Door opener calls give Video; intercom and all other types give None here, whereas
            // the call area's own ActiveCallType gives Intercom for intercom calls.
            this.ActiveCallType = this.ActiveCall.CallType == AccessCallType.DoorOpener
                ? ActiveCallType.Video
                : ActiveCallType.None;
        }
        #endregion
        #endregion
    }
}
