/*
 * Hosts the concierge's main paged area. CreatePages fills a fixed, ordered page list, and events
 * from the injected application state handler switch SelectedPage by position in that list. The
 * service panel, alarm bar and call list are created lazily, while direct dial is created up
 * front. A session disconnect runs the close command. Reset, which Dispose also runs, releases the
 * children through the Ninject kernel and detaches every handler the constructor attached.
 */
using NLog;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.ServicePanel.ViewModels;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Commons.Video.ViewModels;
using Tallavel.Access.Concierge.DirectDial.ViewModels;
using Tallavel.Access.ControlLibrary;
using Tallavel.Access.ControlLibrary.Commands;
using Tallavel.Access.ControlLibrary.Other;
using System;
using System.Windows.Input;
using System.ComponentModel;
using Tallavel.Access.Commons.Journal.ViewModels;
using System.Globalization;
using Ninject;

namespace Tallavel.Access.Concierge.TallavelConnect.ViewModels
{
	public class TallavelConnectContentViewModel : PageViewModelBase
	{
		private static readonly ILogger logger = MasterKernelProvider.LogFactory();

		private readonly IKernel ninjectKernel;
		private readonly IApplicationStateHandler applicationStateHandler;
		private readonly ISessionHandler sessionHandler;
		private readonly IAscViewModelFactory viewModelFactory;
		private readonly ICommonViewModelFactory commonViewModelFactory;
		private readonly ISettingsHandler settingsHandler;
		private readonly IScreenSaverHandler screenSaverHandler;
		/// <summary>
		/// These backing fields stay null until first read, which lets Reset skip children that
		/// were never created.
		/// </summary>
		private ServicePanelViewModel servicePanelViewModel;
		private TallavelConnectAlarmBarViewModel alarmBarViewModel;
		private TallavelConnectCallListViewModel callListViewModel;
		/// <summary>
		/// CreatePages sets this to true; the session-disconnect handler does nothing while it is
		/// false.
		/// </summary>
		private bool isUserLoggedOn;

		public TallavelConnectContentViewModel(IKernel ninjectKernel, IApplicationStateHandler applicationStateHandler, IBusinessHandlerFactory businessHandlerFactory, IAscViewModelFactory viewModelFactory, ICommonViewModelFactory commonViewModelFactory)
		{
			if (businessHandlerFactory == null)
			{
				throw new ArgumentNullException("businessHandlerFactory");
			}

			if (viewModelFactory == null)
			{
				throw new ArgumentNullException("viewModelFactory");
			}

			this.ninjectKernel = ninjectKernel;
			this.applicationStateHandler = applicationStateHandler ?? throw new ArgumentNullException("applicationStateHandler");
			this.viewModelFactory = viewModelFactory;
			this.commonViewModelFactory = commonViewModelFactory;
			this.sessionHandler = businessHandlerFactory.CreateSessionHandler();
			this.settingsHandler = businessHandlerFactory.CreateSettingsHandler();
			this.screenSaverHandler = businessHandlerFactory.CreateScreenSaverHandler();

			// Removing the handler before adding it keeps at most one subscription of this
			// handler.
			sessionHandler.SessionDisconnected -= SessionHandler_SessionDisconnected;
			sessionHandler.SessionDisconnected += SessionHandler_SessionDisconnected;

			// Each handler attached here is detached again in Reset. Any new subscription must be
			// paired there, or the state handler keeps this instance reachable after release.
			applicationStateHandler.PropertyChanged += ApplicationStateHandlerPropertyChanged;
			applicationStateHandler.SettingsVisibleChanged += ApplicationStateHandler_SettingsVisibleChanged;
			applicationStateHandler.ShortcutAllItemsSelectedEvent += ShortcutAllItemsSelectedEventHandler;
			applicationStateHandler.ShortcutItemSelectedEvent += ShortcutItemSelectedEventHandler;
			applicationStateHandler.ResolveEditContactEvent += ResolveContactEditEventHandler;
			applicationStateHandler.CaptureItemSelectedEvent += CaptureItemSelectedEventHandler;
			applicationStateHandler.GotoCommunicationPageEvent += GotoCommunicationPageEvent;
			applicationStateHandler.SettingsChanged += ApplicationStateHandler_SettingsChanged;

			MoveToPageCommand = new RelayCommand(ExecuteMoveToPageCommand, CanExecuteMoveToPageCommand);
			this.DirectDial = viewModelFactory.CreateDirectDialViewModel();
		}

		public override string DisplayName
		{
			get
			{
				return "TallavelConnectContentViewModel";
			}
		}

		public bool IsOnLastPage
		{
			get
			{
				// This compares with the last index: with nine pages and page 8 selected it is
				// true. With no selection the index is -1, so it is false unless Pages is empty.
				return CurrentPageIndex == Pages.Count - 1;
			}
		}

		public ServicePanelViewModel ServicePanel
		{
			get
			{
				// The panel is created on first access and then cached; Reset releases it only if
				// it was created.
				return servicePanelViewModel ?? (servicePanelViewModel = commonViewModelFactory.CreateServicePanelViewModel());
			}
		}

		public TallavelConnectAlarmBarViewModel AlarmBar
		{
			get
			{
				return alarmBarViewModel ?? (alarmBarViewModel = commonViewModelFactory.CreateTallavelConnectAlarmBarViewModel());
			}
		}

		public TallavelConnectCallListViewModel CallList
		{
			get
			{
				return callListViewModel ?? (callListViewModel = commonViewModelFactory.CreateTallavelConnectCallListViewModel());
			}
		}

		public DirectDialViewModel DirectDial { get; }

		public bool IsUserLoggedOn
		{
			get
			{
				return isUserLoggedOn;
			}

			set
			{
				if (isUserLoggedOn == value)
				{
					return;
				}

				isUserLoggedOn = value;
				OnPropertyChanged("IsUserLoggedOn");
			}
		}

		public ICommand MoveToPageCommand { get; }

		public bool DisplayDirectDial
		{
			get
			{
				// The value is read from settings on every get; bindings refresh because
				// ApplicationStateHandler_SettingsChanged raises the notification for this name.
				return settingsHandler.ApplicationSettings.DisplayDirectDial;
			}
		}

		/// <returns>index starting at zero or minus one if no current page is available</returns>
		private int CurrentPageIndex
		{
			get
			{
				if (SelectedPage == null)
				{
					return -1;
				}

				// IndexOf also returns -1 when the selected page is not in Pages.
				return Pages.IndexOf(SelectedPage);
			}
		}

		public override bool IsValid()
		{
			return true;
		}

		public override void PageWillBeOpened()
		{
			base.PageWillBeOpened();

			if (SelectedPage == null)
			{
				// With no selection, the first page is chosen (communication, in CreatePages
				// order), so Pages must hold at least one entry here.
				SelectedPage = Pages[0];
			}
		}


		public override void Reset()
		{
			// Children are reset before release so their own cleanup runs. Detaching the handlers
			// does nothing harmful if Reset runs more than once, because removing an unattached
			// handler has no effect.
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

			// Reset DirectDial
			if (this.DirectDial != null)
			{
				this.ninjectKernel.Release(this.DirectDial);
				this.DirectDial?.Dispose();
			}

			sessionHandler.SessionDisconnected -= SessionHandler_SessionDisconnected;
			applicationStateHandler.PropertyChanged -= ApplicationStateHandlerPropertyChanged;
			applicationStateHandler.SettingsVisibleChanged -= ApplicationStateHandler_SettingsVisibleChanged;
			applicationStateHandler.ShortcutAllItemsSelectedEvent -= ShortcutAllItemsSelectedEventHandler;
			applicationStateHandler.ShortcutItemSelectedEvent -= ShortcutItemSelectedEventHandler;
			applicationStateHandler.ResolveEditContactEvent -= ResolveContactEditEventHandler;
			applicationStateHandler.CaptureItemSelectedEvent -= CaptureItemSelectedEventHandler;
			applicationStateHandler.GotoCommunicationPageEvent -= GotoCommunicationPageEvent;
			applicationStateHandler.SettingsChanged -= ApplicationStateHandler_SettingsChanged;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Managed cleanup is Reset itself, so disposing also detaches all handlers and
				// releases the children.
				Reset();
			}

			base.Dispose(disposing);
		}


		protected override void CreatePages()
		{
			// Marks the user as logged on, so a later session disconnect closes this page.
			IsUserLoggedOn = true;
			logger.Info("Creating application pages.");

			// lets add the main pages of our application
			Pages.Add(viewModelFactory.CreateCommunicationPageViewModel());
			// Handlers below select pages by index: 0 communication, 1 contacts, 2 journal, 5
			// video, 6 settings, 7 licensing, 8 about. Reordering or inserting pages breaks them.
			Pages.Add(viewModelFactory.CreateContactsPageViewModel());
			Pages.Add(commonViewModelFactory.CreateJournalPageViewModel());
			Pages.Add(commonViewModelFactory.CreateSwitchingFunctionsPageViewModel());
			Pages.Add(viewModelFactory.CreateSystemFunctionsPageViewModel());
			Pages.Add(commonViewModelFactory.CreateVideoPageViewModel(false));
			Pages.Add(commonViewModelFactory.CreateSettingsPageViewModel());
			Pages.Add(commonViewModelFactory.CreateLicensingPageViewModel());
			Pages.Add(commonViewModelFactory.CreateAboutPageViewModel());
		}

		private bool CanExecuteMoveToPageCommand(object parameter)
		{
			// The command is disabled when no page is selected or the current page is not valid,
			// so the user cannot leave an invalid page.
			return SelectedPage != null && SelectedPage.IsValid();
		}

		private void ExecuteMoveToPageCommand(object parameter)
		{
			// A parameter that is not a PageViewModelBase clears the selection to null.
			SelectedPage = parameter as PageViewModelBase;
			// Switching pages also clears the settings, licensing and about visibility flags in
			// the state handler.
			applicationStateHandler.IsSettingsVisible = false;
			applicationStateHandler.IsLicensingVisible = false;
			applicationStateHandler.IsAboutVisible = false;
		}

		private void SessionHandler_SessionDisconnected(object sender, SessionDisconnectedEventArgs e)
		{
			if (!IsUserLoggedOn)
			{
				logger.Trace("User is not logged in, do not execute the code");
				return;
			}


			logger.Debug("Executing close command");
			applicationStateHandler.IsSettingsVisible = false;
			// The handler is detached before closing, so a repeated disconnect is not handled
			// again.
			sessionHandler.SessionDisconnected -= SessionHandler_SessionDisconnected;

			// calling close will reset and release the ViewModel (and then we could not access everything anymore)
			CloseCommand.Execute(this);

			// The screen saver handler is held in a field, so it can still be reached after the
			// close resets this instance.
			screenSaverHandler.EnableScreenSaver();
		}

		private void ApplicationStateHandlerPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to visible switches the page; hiding licensing or about leaves the
			// current page as it is.
			if (e.PropertyName == "IsLicensingVisible")
			{
				if (applicationStateHandler.IsLicensingVisible)
				{
					// Index 7 is the licensing page added by CreatePages.
					SelectedPage = Pages[7];
				}
			}
			else if (e.PropertyName == "IsAboutVisible")
			{
				if (applicationStateHandler.IsAboutVisible)
				{
					SelectedPage = Pages[8];
				}
			}
		}

		private void ApplicationStateHandler_SettingsVisibleChanged(object sender, EventArgs e)
		{
			if (applicationStateHandler.IsSettingsVisible)
			{
				// Index 6 is the settings page; hiding settings does not move back.
				SelectedPage = Pages[6];
			}
		}

		private void ShortcutAllItemsSelectedEventHandler(object sender, TShortcutAllItemsSelectedEventArgs e)
		{
			OpenSubPage(e.ShortcutType);
		}

		private void ShortcutItemSelectedEventHandler(object sender, TShortcutItemSelectedEventArgs e)
		{
			// A single shortcut item opens the journal for the item's notification type, the same
			// route as selecting all items of one type.
			OpenSubPage(e.ShortcutItem.NotificationType);
		}

		/// <summary>
		/// The capture is passed to the video page at index 5 without changing SelectedPage; if
		/// that page is another type, the null-conditional call skips it.
		/// </summary>
		private void CaptureItemSelectedEventHandler(object sender, TCaptureItemSelectedEventArgs e)
		{
			(Pages[5] as VideoPageViewModel)?.SetVideoPage(e.CaptureToSelect);
		}

		/// <summary>
		/// The journal page is selected first, then the shortcut type is passed on to it.
		/// </summary>
		private void OpenSubPage(Tallavel.Access.ControlLibrary.Other.ShortcutType shortcutType)
		{
			SelectedPage = Pages[2]; //journal page
			(Pages[2] as JournalPageViewModel)?.SetJournalPage(shortcutType);
		}

		private void ResolveContactEditEventHandler(object sender, ResolveEditContactEventArgs e)
		{
			// Index 1 is the contacts page; the event arguments are not read.
			SelectedPage = Pages[1];
		}

		private void GotoCommunicationPageEvent(object sender, EventArgs e)
		{
			SelectedPage = Pages[0];
		}

		private void ApplicationStateHandler_SettingsChanged(object sender, EventArgs e)
		{
			// Settings may change off the UI thread. In that case the handler queues itself with
			// the same arguments via BeginInvoke and returns, so the notification is raised later
			// on the dispatcher thread.
			if (Dispatcher.CheckAccess())
			{
				logger.Debug(CultureInfo.InvariantCulture, "{0} has changed.", nameof(DisplayDirectDial));
				OnPropertyChanged(nameof(DisplayDirectDial));
			}
			else
			{
				Dispatcher.BeginInvoke(new Action<object, EventArgs>(ApplicationStateHandler_SettingsChanged), sender, e);
			}
		}
	}
}
