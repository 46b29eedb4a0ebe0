/*
 * Runs the main content page of the ValteTo window. On first open it builds nine sub-pages and
 * then switches between them in response to application-state events, client-mode changes and the
 * move-to-page command. It also tracks the active call from the call handler and the call area
 * shared through the provider. Handlers added in the constructor stay for the object's lifetime
 * until Reset removes them. Handlers added in PageWillBeOpened are removed and added again, so
 * each open leaves exactly one subscription. Reset, called from Dispose and by the root view model
 * on close, releases the lazily created child view models and unhooks every handler.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Ninject;
using NLog;
using ValteTo.ActiveCallArea.ViewModels;
using ValteTo.Other;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.ControlLibrary;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Journal.ViewModels;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.ServicePanel.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.Video.ViewModels;


namespace ValteTo.Root.ViewModels
{
    /// <summary>
    /// A page view model that also hosts its own list of sub-pages (Pages) and the one shown
    /// (SelectedPage). Several handlers select sub-pages by fixed index, so they depend on the
    /// order set in CreatePages.
    /// </summary>
    public class ValteToContentViewModel : PageViewModelBase
    {
        #region fields
        /// <summary>
        /// Static, so every instance writes to one logger.
        /// </summary>
        private static readonly ILogger logger = MasterKernelProvider.LogFactory();

        private readonly IKernel ninjectKernel;

        private readonly ISessionHandler sessionHandler;
        private readonly IAshtViewModelFactory viewModelFactory;
        private readonly ICommonViewModelFactory commonViewModelFactory;
        private readonly ICallHandler masterCallHandler;
        private readonly IClientModeHandler clientModeHandler;
        private readonly IApplicationStateHandler applicationStateHandler;
        private readonly IScreenSaverHandler screenSaverHandler;

        private AshtAlarmViewModel alarmBarViewModel;
        private ServicePanelViewModel servicePanelViewModel;
        private TallavelConnectCallListViewModel callListViewModel;

        private RelayCommand moveToPageCommand;

        private bool isClientModeNormal;

        private InternalPhoneActiveCallAreaViewModel _activeCallArea;
        private ActiveCallType _activeCallType;
        private CallViewModel _activeCall;
        private bool _isUserLoggedOn;
        private bool _isExtended;
        #endregion

        /// <summary>
        /// Only businessHandlerFactory, provider, clientModeHandler and applicationStateHandler are
        /// null-checked. A null kernel or view-model factory fails later, when it is first used.
        /// </summary>
        public ValteToContentViewModel(
            IKernel ninjectKernel,
            IBusinessHandlerFactory businessHandlerFactory,
            IAshtViewModelFactory viewModelFactory,
            ICommonViewModelFactory commonViewModelFactory,
            IClientModeHandler clientModeHandler,
            IApplicationStateHandler applicationStateHandler,
            InternalPhoneActiveCallAreaProvider provider)
        {
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider));
            }

            this.ninjectKernel = ninjectKernel;
            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
            this.viewModelFactory = viewModelFactory;
            this.commonViewModelFactory = commonViewModelFactory;
            this.masterCallHandler = businessHandlerFactory.CreateCallHandler();

            this.clientModeHandler = clientModeHandler ?? throw new ArgumentNullException(nameof(clientModeHandler));
            this.applicationStateHandler = applicationStateHandler ?? throw new ArgumentNullException(nameof(applicationStateHandler));
            this.screenSaverHandler = businessHandlerFactory.CreateScreenSaverHandler();

            // These application-state subscriptions are made once per instance. PageWillBeOpened
            // does not add them again, so after Reset this page no longer reacts to those events.
            this.applicationStateHandler.PropertyChanged += this.ApplicationStateHandlerPropertyChanged;
            this.applicationStateHandler.ShortcutAllItemsSelectedEvent += this.ShortcutAllItemsSelectedEventHandler;
            this.applicationStateHandler.ShortcutItemSelectedEvent += this.ShortcutItemSelectedEventHandler;
            this.applicationStateHandler.CaptureItemSelectedEvent += this.CaptureItemSelectedEventHandler;
            this.applicationStateHandler.GotoCommunicationPageEvent += this.GotoCommunicationPageEvent;
            this.applicationStateHandler.SettingsVisibleChanged += this.ApplicationStateHandler_SettingsVisibleChanged;

            this.ActiveCallArea = provider.RetrieveActiveCallAreaViewModel();
            // The weak handler lets the shared call area, which comes from the provider, raise
            // PropertyChanged without keeping this view model alive.
            WeakEventManager<InternalPhoneActiveCallAreaViewModel, PropertyChangedEventArgs>.AddHandler(this.ActiveCallArea, "PropertyChanged", this.ActiveCallArea_PropertyChanged);

            // This handler maintains IsExtended for the object's lifetime. OnClientModeChanged,
            // added per open, maintains IsClientModeNormal from the same event.
            clientModeHandler.ClientModeChangedEvent += this.ClientModeHandler_ClientModeChangedEvent;
        }

        #region properties

        public override string DisplayName => nameof(ValteToContentViewModel);

        /// <summary>
        /// True when the About page (index 8) is selected. With no pages and no selection, IndexOf
        /// gives -1 and Count - 1 is also -1, so this also reads true.
        /// </summary>
        public bool IsOnLastPage => this.CurrentPageIndex == this.Pages.Count - 1;

        public ServicePanelViewModel ServicePanel
        {
            // Created on first read and cached. Reset resets the cached instance and releases it
            // through the kernel.
            get { return this.servicePanelViewModel ?? (this.servicePanelViewModel = this.commonViewModelFactory.CreateServicePanelViewModel()); }
        }

        public TallavelConnectAlarmBarViewModel AlarmBar
        {
            get { return this.alarmBarViewModel ?? (this.alarmBarViewModel = this.viewModelFactory.CreateAshtAlarmViewModel()); }
        }

        public TallavelConnectCallListViewModel CallList
        {
            get { return this.callListViewModel ?? (this.callListViewModel = this.viewModelFactory.CreateValteToCallListViewModel()); }
        }

        public InternalPhoneActiveCallAreaViewModel ActiveCallArea
        {
            get => this._activeCallArea;
            set
            {
                // A new area changes what ActiveCallIsLarge reads, so both notifications are
                // raised.
                if (Equals(this._activeCallArea, value))
                {
                    return;
                }

                this._activeCallArea = value;
                this.OnPropertyChanged(nameof(this.ActiveCallIsLarge));
                this.OnPropertyChanged(nameof(this.ActiveCallArea));
            }
        }

        /// <summary>
        /// Getter and Setter for ActiveCallType.
        /// </summary>
        public ActiveCallType ActiveCallType
        {
            get => this._activeCallType;
            set
            {
                if (this._activeCallType == value) return;
                this._activeCallType = value;
                this.OnPropertyChanged(nameof(this.ActiveCallType));
            }
        }

        public CallViewModel ActiveCall
        {
            get => this._activeCall;
            set
            {
                if (Equals(this._activeCall, value))
                {
                    return;
                }
                this._activeCall = value;
                this.OnPropertyChanged(nameof(this.ActiveCall));
            }
        }

        /// <summary>
        /// Besides the attributes, this value is raised explicitly from the ActiveCallArea setter,
        /// on call-list updates and on split-view changes. It is false while no call area is
        /// attached.
        /// </summary>
        [DependsOn(nameof(ActiveCall))]
        [DependsOn(nameof(ActiveCallType))]
        public bool ActiveCallIsLarge => this.ActiveCallArea != null && this.ActiveCallArea.ActiveCallIsLarge;

        public bool IsUserLoggedOn
        {
            get => this._isUserLoggedOn;
            set
            {
                if (this._isUserLoggedOn == value) return;
                this._isUserLoggedOn = value;
                this.OnPropertyChanged(nameof(this.IsUserLoggedOn));
            }
        }

        /// <summary>
        /// Built once on first read. CanExecute asks the currently selected page whether it is
        /// valid, so the command is disabled while that page is invalid or nothing is selected.
        /// </summary>
        public ICommand MoveToPageCommand => this.moveToPageCommand ?? (this.moveToPageCommand = new RelayCommand(this.ExecuteMoveToPageCommand, this.CanExecuteMoveToPageCommand));

        public bool IsClientModeNormal
        {
            get => this.isClientModeNormal;
            set
            {
                if (this.isClientModeNormal != value)
                {
                    this.isClientModeNormal = value;
                    this.OnPropertyChanged(nameof(this.IsClientModeNormal));
                }
            }
        }

        public bool IsExtended
        {
            get => this._isExtended;
            set
            {
                if (this._isExtended == value) return;
                this._isExtended = value;
                this.OnPropertyChanged(nameof(this.IsExtended));
            }
        }

        /// <summary>
        /// Gives -1 when SelectedPage is null or not in Pages.
        /// </summary>
        private int CurrentPageIndex => this.Pages.IndexOf(this.SelectedPage);
        #endregion

        /// <summary>
        /// Each cached child is reset before it is released through the kernel. Removing a delegate
        /// that was never added to an event is a no-op, so unhooking the per-open handlers is
        /// harmless even if the page was never opened.
        /// </summary>
        public override void Reset()
        {
            logger.Debug("Resetting view");

            if (this.servicePanelViewModel != null)
            {
                this.servicePanelViewModel.Reset();
                this.ninjectKernel.Release(this.servicePanelViewModel);
            }

            if (this.alarmBarViewModel != null)
            {
                this.alarmBarViewModel.Reset();
                this.ninjectKernel.Release(this.alarmBarViewModel);
            }

            if (this.callListViewModel != null)
            {
                this.callListViewModel.Reset();
                this.ninjectKernel.Release(this.callListViewModel);
            }

            // The call area is released through the kernel and then disposed, without a Reset
            // call.
            if (this.ActiveCallArea != null)
            {
                this.ninjectKernel.Release(this.ActiveCallArea);
                this.ActiveCallArea.Dispose();
            }

            this.applicationStateHandler.PropertyChanged -= this.ApplicationStateHandlerPropertyChanged;
            this.applicationStateHandler.ShortcutAllItemsSelectedEvent -= this.ShortcutAllItemsSelectedEventHandler;
            this.applicationStateHandler.ShortcutItemSelectedEvent -= this.ShortcutItemSelectedEventHandler;
            this.applicationStateHandler.CaptureItemSelectedEvent -= this.CaptureItemSelectedEventHandler;
            this.applicationStateHandler.GotoCommunicationPageEvent -= this.GotoCommunicationPageEvent;
            this.applicationStateHandler.SettingsVisibleChanged -= this.ApplicationStateHandler_SettingsVisibleChanged;

            this.clientModeHandler.ClientModeChangedEvent -= this.ClientModeHandler_ClientModeChangedEvent;
            this.clientModeHandler.ClientModeChangedEvent -= this.OnClientModeChanged;
            this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
            this.masterCallHandler.CallListUpdated -= this.MasterCallHandler_CallListUpdated;

        }

        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Pages are built only when the list is empty, so reopening keeps the existing sub-pages
        /// and their state.
        /// </summary>
        public override void PageWillBeOpened()
        {
            base.PageWillBeOpened();

            if (this.Pages.Count < 1)
            {
                this.CreatePages();
            }

            if (this.SelectedPage == null)
            {
                // Index 6 is the empty page from CreatePages. It serves as the home page, paired
                // with normal client mode in ExecuteMoveToPageCommand.
                this.SelectedPage = this.Pages[6];
            }

            this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
            this.sessionHandler.SessionDisconnected += this.SessionHandler_SessionDisconnected;


            this.clientModeHandler.ClientModeChangedEvent -= this.OnClientModeChanged;
            this.clientModeHandler.ClientModeChangedEvent += this.OnClientModeChanged;
            // The mode-changed event only reports later changes, so the current mode is copied
            // here once.
            this.IsClientModeNormal = this.clientModeHandler.ClientMode.Equals(ClientMode.Normal);

            this.masterCallHandler.CallListUpdated -= this.MasterCallHandler_CallListUpdated;
            this.masterCallHandler.CallListUpdated += this.MasterCallHandler_CallListUpdated;

            // The shared call area opens with the page that shows it, so its context menu has its
            // actions.
            this.ActiveCallArea?.PageWillBeOpened();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Reset();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The order of these calls fixes the indices used elsewhere: 0 communication, 1 video, 2
        /// system functions, 3 switching functions, 4 journal, 5 settings, 6 empty, 7 licensing, 8
        /// about. Setting IsUserLoggedOn here arms SessionHandler_SessionDisconnected.
        /// </summary>
        protected override void CreatePages()
        {
            this.IsUserLoggedOn = true;

            logger.Info("Creating application pages.");
            this.Pages.Add(this.viewModelFactory.CreateCommunicationPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateVideoPageViewModel(true));
            this.Pages.Add(this.viewModelFactory.CreateSystemFunctionsPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateSwitchingFunctionsPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateJournalPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateSettingsPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateEmptyPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateLicensingPageViewModel());
            this.Pages.Add(this.commonViewModelFactory.CreateAboutPageViewModel());
        }

        /// <summary>
        /// The call list is re-read on every update. A video call becomes VideoLargeFull when the
        /// area shows it large and VideoSmallFull otherwise; any other call becomes Audio. With no
        /// active call, ActiveCallType keeps its last value.
        /// </summary>
        private void MasterCallHandler_CallListUpdated(object sender, CallListUpdatedEventArgs e)
        {
            this.ActiveCall = this.masterCallHandler.ActiveCall;

            if (this.ActiveCall != null)
            {
                if (this.ActiveCall.CallType == AccessCallType.Video)
                {
                    this.ActiveCallType = this.ActiveCallIsLarge ? ActiveCallType.VideoLargeFull : ActiveCallType.VideoSmallFull;
                }
                else
                {
                    this.ActiveCallType = ActiveCallType.Audio;
                }
            }

            this.OnPropertyChanged(nameof(this.ActiveCallIsLarge));
        }

        private bool CanExecuteMoveToPageCommand(object parameter)
        {
            return this.SelectedPage != null && this.SelectedPage.IsValid();
        }

        /// <summary>
        /// A page parameter selects that page. Any other parameter, including null, toggles the
        /// client mode. For example, from Normal the mode becomes Extended and the communication
        /// page (index 0) is shown. From Extended the mode becomes Normal and the empty page (index
        /// 6) is shown.
        /// </summary>
        private void ExecuteMoveToPageCommand(object parameter)
        {
            if (parameter is PageViewModelBase pageViewModel)
            {
                this.SelectedPage = pageViewModel;

                // client mode is always normal if user is on home page
                if (this.SelectedPage != this.Pages[6])
                {
                    // Choosing the empty page leaves the client mode as it is; every other page
                    // forces Extended.
                    this.clientModeHandler.ClientMode = ClientMode.Extended;
                }
            }
            // if telephone symbol is clicked, just toggle client mode
            else
            {
                if (this.clientModeHandler.ClientMode == ClientMode.Normal)
                {
                    this.clientModeHandler.ClientMode = ClientMode.Extended;
                    this.SelectedPage = this.Pages[0];
                }
                else
                {
                    this.clientModeHandler.ClientMode = ClientMode.Normal;
                    this.SelectedPage = this.Pages[6];
                }
            }

            // hide application settings, licensing and about
            this.applicationStateHandler.IsSettingsVisible = false;
            this.applicationStateHandler.IsLicensingVisible = false;
            this.applicationStateHandler.IsAboutVisible = false;
        }

        /// <summary>
        /// Runs only once pages have been built, so a disconnect before the first open is ignored.
        /// The handler unhooks itself before closing, so a repeated disconnect event cannot close
        /// the page twice. PageWillBeOpened subscribes it again on the next open.
        /// </summary>
        private void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
        {
            if (!this.IsUserLoggedOn)
            {
                logger.Trace("User is not logged in, do not execute the code");
                return;
            }

            logger.Debug("Executing close command");

            this.applicationStateHandler.IsSettingsVisible = false;

            // remove this SessionDisconnected Event again
            this.sessionHandler.SessionDisconnected -= this.SessionHandler_SessionDisconnected;
            this.CloseCommand.Execute(this);

            // The screen saver is enabled only after the close command has run.
            this.screenSaverHandler.EnableScreenSaver();
        }
    
        /// <summary>
        /// Only a ShowSplitView change, matched case-insensitively, re-raises ActiveCallIsLarge so
        /// bindings read it again from the area.
        /// </summary>
        private void ActiveCallArea_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(this.ActiveCallArea.ShowSplitView), StringComparison.OrdinalIgnoreCase))
            {
                this.OnPropertyChanged(nameof(this.ActiveCallIsLarge));
            }
        }

        /// <summary>
        /// Names are compared as literal strings. Only a change to visible selects a page:
        /// licensing is index 7 and about is index 8. Hiding either one leaves the selection
        /// unchanged.
        /// </summary>
        private void ApplicationStateHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLicensingVisible")
            {
                if (this.applicationStateHandler.IsLicensingVisible)
                {
                    this.SelectedPage = this.Pages[7];
                }
            }
            else if (e.PropertyName == "IsAboutVisible")
            {
                if (this.applicationStateHandler.IsAboutVisible)
                {
                    this.SelectedPage = this.Pages[8];
                }
            }
        }

        /// <summary>
        /// Settings (index 5) needs the extended client mode, so both the page and the mode are
        /// set. Hiding settings does nothing here.
        /// </summary>
        private void ApplicationStateHandler_SettingsVisibleChanged(object sender, EventArgs e)
        {
            if (!this.applicationStateHandler.IsSettingsVisible)
            {
                return;
            }

            this.SelectedPage = this.Pages[5];
            this.clientModeHandler.ClientMode = ClientMode.Extended;
        }

        private void OnClientModeChanged(object sender, ClientModeChangedEventArgs e)
        {
            this.IsClientModeNormal = e.NewClientMode == ClientMode.Normal;
        }

        private void ShortcutAllItemsSelectedEventHandler(object sender, TShortcutAllItemsSelectedEventArgs e)
        {
            this.OpenJournalSubPage(e.ShortcutType);
        }

        private void ShortcutItemSelectedEventHandler(object sender, TShortcutItemSelectedEventArgs e)
        {
            this.OpenJournalSubPage(e.ShortcutItem.NotificationType);
        }

        /// <summary>
        /// Index 1 is the video page. If that entry is another type, the as-cast yields null and
        /// nothing happens. Pages must already be built, since indexing an empty list throws.
        /// </summary>
        private void CaptureItemSelectedEventHandler(object sender, TCaptureItemSelectedEventArgs e)
        {
            (this.Pages[1] as VideoPageViewModel)?.SetVideoPage(e.CaptureToSelect);
        }

        private void GotoCommunicationPageEvent(object sender, EventArgs e)
        {
            this.SelectedPage = this.Pages[0];
            this.clientModeHandler.ClientMode = ClientMode.Extended;
        }

        /// <summary>
        /// The journal page is selected and the window extended before the sub-page is chosen. The
        /// cast leaves the call without effect if index 4 holds another type.
        /// </summary>
        private void OpenJournalSubPage(ShortcutType shortcutType)
        {
            this.SelectedPage = this.Pages[4]; // count starts with 0 for index values
            this.clientModeHandler.ClientMode = ClientMode.Extended;
            (this.Pages[4] as JournalPageViewModel)?.SetJournalPage(shortcutType);
        }

        private void ClientModeHandler_ClientModeChangedEvent(object sender, ClientModeChangedEventArgs e)
        {
            this.IsExtended = e.NewClientMode == ClientMode.Extended;
        }
    }
}
