/*
 * Manages the top-level window of ValteTo, switching between a full content page and a compact
 * widget page that share one call area from the provider. InitializeWindowPages creates both pages
 * as a pair and subscribes to client-view changes. Those changes swap the shown page and copy call
 * state from the page being left. A session disconnect shrinks the window and detaches the shared
 * call area, guarded by a flag so it runs once per session. The next connect reattaches the area
 * and shows the content page. Session events may arrive off the UI thread, so the handlers that
 * touch pages run through the Dispatcher.
 */
using System;
using System.Drawing;
using System.Linq;
using Ninject;
using NLog;
using ValteTo.ActiveCallArea;
using ValteTo.ActiveCallArea.ViewModels;
using ValteTo.Other;
using ValteTo.Widget.ViewModels;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;


namespace ValteTo.Root.ViewModels
{
    /// <summary>
    /// Adds the content/widget pair and widget sizing to the base connect view model.
    /// </summary>
    public class ValteToRootViewModel : TallavelConnectViewModel
    {
        private readonly IKernel ninjectKernel;
        private readonly IAshtViewModelFactory ashtViewModelFactory;
        private readonly IClientModeHandler clientModeHandler;
        private readonly InternalPhoneActiveCallAreaProvider callAreaProvider;

        private ValteToContentViewModel valteToContentViewModel;
        private ValteToWidgetViewModel valteToWidgetViewModel;

        private bool widgetEnabled;
        private bool fullContentViewActive;
        /// <summary>
        /// Volatile because disconnect and connect handlers write it from different threads. It
        /// stays set until the next connect clears it, so repeated disconnect events are handled
        /// once.
        /// </summary>
        private volatile bool isAlreadyDisconnected;

        /// <summary>
        /// The kernel and factory are stored before the null checks run. clientModeHandler is not
        /// checked and is assigned only after the status bar is created. The context menu is filled
        /// last, after the status bar is set.
        /// </summary>
        public ValteToRootViewModel(
            IKernel ninjectKernel,
            IAshtViewModelFactory ashtViewModelFactory,
            ICommonViewModelFactory viewModelFactory,
            IBusinessHandlerFactory businessHandlerFactory,
            IClientModeHandler clientModeHandler,
            IApplicationStateHandler applicationStateHandler,
            AppCommons appCommons,
            InternalPhoneActiveCallAreaProvider provider) 
            : base(viewModelFactory, businessHandlerFactory, applicationStateHandler, appCommons)
        {
            this.ninjectKernel = ninjectKernel;
            this.ashtViewModelFactory = ashtViewModelFactory;
            // Starts true because the content page, not the widget, is the first full view.
            this.FullContentViewActive = true;

            this.callAreaProvider = provider;

            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            if (ashtViewModelFactory == null)
            {
                throw new ArgumentNullException(nameof(ashtViewModelFactory));
            }

            businessHandlerFactory.CreateSessionHandler().SessionConnected += this.SessionHandler_SessionConnected;

            this.StatusBarComboBox = ashtViewModelFactory.CreateValteToStatusBarViewModel();

            this.clientModeHandler = clientModeHandler;
            base.FillContextMenu();
        }

        public bool WidgetEnabled
        {
            get => this.widgetEnabled;
            set
            {
                if (this.widgetEnabled == value)
                {
                    return;
                }

                this.widgetEnabled = value;
                this.OnPropertyChanged(nameof(this.WidgetEnabled));
            }
        }

        public bool FullContentViewActive
        {
            get => this.fullContentViewActive;
            set
            {
                if (this.fullContentViewActive == value)
                {
                    return;
                }

                this.fullContentViewActive = value;
                this.OnPropertyChanged(nameof(this.FullContentViewActive));
            }
        }

        /// <summary>
        /// WidgetSize is a System.Drawing.Size struct, so its width cannot be changed in place. A
        /// new Size is stored with the old height: 300x200 set to width 320 becomes 320x200.
        /// </summary>
        public int WidgetWidth
        {
            get { return this.SettingsHandler.ApplicationSettings.WidgetSize.Width; }
            set
            {
                if (this.WidgetWidth == value)
                {
                    return;
                }

                var applicationSettings = this.SettingsHandler.ApplicationSettings;
                if (applicationSettings.WidgetSize.Width != value)
                {
                    this.SettingsHandler.ApplicationSettings.WidgetSize = new Size(value, applicationSettings.WidgetSize.Height);
                }

                this.OnPropertyChanged(nameof(this.WidgetWidth));
            }
        }

        /// <summary>
        /// Same as WidgetWidth, keeping the width and replacing the height.
        /// </summary>
        public int WidgetHeight
        {
            get { return this.SettingsHandler.ApplicationSettings.WidgetSize.Height; }
            set
            {
                if (this.WidgetHeight == value)
                {
                    return;
                }

                if (this.SettingsHandler.ApplicationSettings.WidgetSize.Height != value)
                {
                    this.SettingsHandler.ApplicationSettings.WidgetSize = new Size(this.SettingsHandler.ApplicationSettings.WidgetSize.Width, value);
                }

                this.OnPropertyChanged(nameof(this.WidgetHeight));
            }
        }

        /// <summary>
        /// The pair is created only when both fields are null, that is on first use or after the
        /// content page closed and cleared them. The Contains checks stop a rebuild from adding
        /// either page twice.
        /// </summary>
        protected override void InitializeWindowPages()
        {
            base.InitializeWindowPages();

            if (this.valteToContentViewModel == null && this.valteToWidgetViewModel == null)
            {
                this.valteToContentViewModel = this.ashtViewModelFactory.CreateValteToContentViewModel();
                this.valteToWidgetViewModel = this.ashtViewModelFactory.CreateValteToWidgetViewModel();
            }

            if (this.valteToContentViewModel != null && !this.WindowPages.Contains(this.valteToContentViewModel))
            {
                this.WindowPages.Add(this.valteToContentViewModel);
            }

            if (this.valteToWidgetViewModel != null && !this.WindowPages.Contains(this.valteToWidgetViewModel))
            {
                this.WindowPages.Add(this.valteToWidgetViewModel);
            }

            // Removing first keeps one subscription when the pages are rebuilt after a disconnect.
            this.clientModeHandler.ClientViewChangedEvent -= this.ClientViewChangedEvent;
            this.clientModeHandler.ClientViewChangedEvent += this.ClientViewChangedEvent;
        }

        /// <summary>
        /// Closing the content page also removes and releases the widget, located by exact type.
        /// Both fields are then cleared so the next InitializeWindowPages creates a fresh pair. The
        /// base handler runs last, for every sender.
        /// </summary>
        protected override void OnWindowPageRequestClose(object sender, EventArgs e)
        {
            // The log-on page and the content page close from session events raised off the UI
            // thread; the pages are replaced and rebuilt on the UI thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => this.OnWindowPageRequestClose(sender, e));
                return;
            }

            if (sender is ValteToContentViewModel viewModel)
            {
                // remove widget as well
                var viewModelToRemove = this.WindowPages.FirstOrDefault(wp => wp.GetType() == typeof(ValteToWidgetViewModel));
                if (viewModelToRemove != null)
                {
                    this.WindowPages.Remove(viewModelToRemove);
                    this.ninjectKernel.Release(viewModelToRemove);
                }

                viewModel.Reset();
                this.ninjectKernel.Release(viewModel);

                this.valteToContentViewModel = null;
                this.valteToWidgetViewModel = null;
            }

            base.OnWindowPageRequestClose(sender, e);
        }

        /// <summary>
        /// With nothing shown or only the log-on page, the first window page is shown before the
        /// base showing logic runs.
        /// </summary>
        protected override void OnShowApplication()
        {
            if (this.CurrentWindowPage == null || this.CurrentWindowPage is LogOnPageViewModel)
            {
                this.CurrentWindowPage = this.WindowPages[0];
            }

            base.OnApplicationShowing();
        }

        /// <summary>
        /// Unsubscribes from view changes before disposing the pages, so no view switch can reach a
        /// disposed page.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.clientModeHandler.ClientViewChangedEvent -= this.ClientViewChangedEvent;

            this.valteToContentViewModel?.Dispose();
            this.valteToWidgetViewModel?.Dispose();

            base.Dispose(disposing);
        }

        /// <summary>
        /// The flag is set first, so a second disconnect returns at once. The window is set to
        /// normal mode and full-content view on the UI thread; Invoke waits for each to finish. The
        /// shared area is then reset in the provider and dropped from both pages before the base
        /// handler runs.
        /// </summary>
        protected override void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
        {
            if (this.isAlreadyDisconnected)
            {
                return;
            }

            this.isAlreadyDisconnected = true;
            this.WidgetEnabled = false;

            this.Dispatcher.Invoke(this.SetClientSizeToNormalSize);
            this.Dispatcher.Invoke(() => this.clientModeHandler.ClientView = ClientView.FullContent);

            this.callAreaProvider.ResetActiveCallAreaViewModel();
            if (this.valteToContentViewModel != null)
            {
                this.valteToContentViewModel.ActiveCallArea = null;
            }

            if (this.valteToWidgetViewModel != null)
            {
                this.valteToWidgetViewModel.ActiveCallArea = null;
            }

            base.SessionHandler_SessionDisconnected(sender, e);
        }

        /// <summary>
        /// Both pages must exist here, because they are used without null checks. The area is read
        /// from the provider after its reset on disconnect, and the widget is given the same
        /// instance as the content page.
        /// </summary>
        private void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            // Raised off the UI thread: the content page is opened, and builds its pages, on the UI
            // thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(() => this.SessionHandler_SessionConnected(sender, e));
                return;
            }

            this.isAlreadyDisconnected = false;
            this.WidgetEnabled = true;

            // A failed log-on dropped the shared call area; both pages take the current one.
            this.valteToContentViewModel.ActiveCallArea = this.callAreaProvider.RetrieveActiveCallAreaViewModel();
            this.valteToWidgetViewModel.ActiveCallArea = this.valteToContentViewModel.ActiveCallArea;

            this.CurrentWindowPage = this.valteToContentViewModel;
        }

        /// <summary>
        /// Normal client mode is the small window size.
        /// </summary>
        private void SetClientSizeToNormalSize()
        {
            this.clientModeHandler.ClientMode = ClientMode.Normal;
        }

        /// <summary>
        /// Any view other than Phone (the window's widget view) counts as full content. Call state is copied only when the
        /// page being left is the one currently shown.
        /// </summary>
        private void ClientViewChangedEvent(object sender, ClientViewChangedEventArgs e)
        {
            // Only a connect leaves the log-on page: a failed log-on keeps it with its feedback.
            if (this.CurrentWindowPage is LogOnPageViewModel)
            {
                return;
            }

            // Phone shows the widget and clears FullContentViewActive; every other view shows the
            // content page and sets it.
            if (e.NewClientView == ClientView.Phone)
            {
                // The exact type is compared, so a subclass of the content page does not count as
                // the page being left.
                if (this.CurrentWindowPage.GetType() == typeof(ValteToContentViewModel))
                {
                    this.valteToWidgetViewModel.ActiveCall = this.valteToContentViewModel.ActiveCall;
                    this.valteToWidgetViewModel.ActiveCallArea = this.valteToContentViewModel.ActiveCallArea;
                    this.valteToWidgetViewModel.ActiveCallType = this.valteToContentViewModel.ActiveCallType;
                    this.valteToWidgetViewModel.CallList = this.valteToContentViewModel.CallList;
                }

                this.CurrentWindowPage = this.valteToWidgetViewModel;
                this.FullContentViewActive = false;
            }
            else
            {
                // Leaving the widget copies its call, area and type back to the content page.
                if (this.CurrentWindowPage.GetType() == typeof(ValteToWidgetViewModel))
                {
                    this.valteToContentViewModel.ActiveCall = this.valteToWidgetViewModel.ActiveCall;
                    this.valteToContentViewModel.ActiveCallArea = this.valteToWidgetViewModel.ActiveCallArea;
                    this.valteToContentViewModel.ActiveCallType = this.valteToWidgetViewModel.ActiveCallType;
                    this.valteToWidgetViewModel.CallList = this.valteToContentViewModel.CallList;
                }

                this.CurrentWindowPage = this.valteToContentViewModel;
                this.FullContentViewActive = true;
            }
        }
    }
}
