/*
 * Main window view model of the client that reacts to master-page requests from the controller. A
 * content-page request creates a new ClientContentPageViewModel, installs it as main content,
 * marks the status bar, shortcut bar and window as logged in, and may minimize the window. A
 * log-off request drops Extended mode back to Default. Swapping MainContentViewModel closes the
 * old page before opening the new one. Journal messages set two missed-activity flags that choose
 * the tray icon. Login state and settings changes trigger notifications for the derived window
 * properties CloseBehavior, ShowTaskBarState and CloseImmediately.
 */
using Hardcodet.Wpf.TaskbarNotification;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Other;

using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.Utilities;
using Tallavel.Basics;

using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.MainPages
{
	/// <inheritdoc cref="ApplicationViewModel" />
	public class ClientMainWindowViewModel : ApplicationViewModel
	{
		// Fields.
		#region Fields.

		private readonly IAshtViewModelFactory ashtViewModelFactory_;
		private readonly IClientModeHandler clientModeHandler_;
		private readonly IWindowStateHandler windowStateHandler_;
		/// <summary>
		/// Kept so that a change of client view can put the same content page back as main content.
		/// </summary>
		private ClientContentPageViewModel clientContentPageViewModel_;
		private MainPageViewModel mainContentViewModel_;
		private bool widgetEnabled_;
		/// <summary>
		/// Set from journal update messages: one flag per journal source, combined by
		/// ApplicationNotifyIcon.
		/// </summary>
		private bool hasMissedCallsDetailRecords_;
		private bool hasMissedVoiceMailRecords_;
		/// <summary>
		/// Explicit override; ShowTaskBarState is also true whenever HideFromTaskBar is off.
		/// </summary>
		private bool showTaskBarState_;

		#endregion

		// Constructors.
		#region Constructors.
		
		public ClientMainWindowViewModel(
			ILogger loggerParam,
			AppCommons appCommonsParam,
			Dispatcher dispatcherParam,
			SharedData sharedData,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			IAshtViewModelFactory ashtViewModelFactory,
			IClientHandlerFactory clientHandlerFactory,
			ICommonsControllerFactory commonsControllerFactory,
			ISessionContainer sessionContainer,
			IHandlerFactory handlerFactory,
			IMessageManager messageManager)
            : base(loggerParam, appCommonsParam, dispatcherParam, sharedData, clientSharedViewModelFactory, commonsControllerFactory, sessionContainer, handlerFactory, messageManager)
		{
			ashtViewModelFactory_ = ashtViewModelFactory;
			StatusBar = ashtViewModelFactory.CreateClientStatusBarViewModel();
			ShortcutBar = ashtViewModelFactory.CreateClientShortCutBarViewModel();
			clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
			// View changes are handled only while logged in (see the handler below).
			clientModeHandler_.ClientViewModeChanged += ClientModeHandler__ClientViewModeChanged;

			windowStateHandler_ = handlerFactory.CreateWindowStateHandler();

			// Journal updates drive the missed-activity flags and the tray icon.
			messageManager.Subscribe<JournalRecordUpdateMessage>(this, OnJournalRecordUpdateMessageReceived);
		}

		#endregion

		// Properties.
		#region Properties.

		public override string ApplicationNotifyIcon
		{
			get
			{
				// Logged out shows the plain icon whatever the flags say. Logged in with either
				// flag set shows the missed-activity icon.
				if (IsLoggedIn == false)
					return "/Resources/Icons/ASHTTrayIcon.ico";

				if (hasMissedCallsDetailRecords_ || hasMissedVoiceMailRecords_)
					return "/Resources/Icons/ASHTTrayIconMissedActivity.ico";

				return "/Resources/Icons/ASHTTrayIcon.ico";
			}
		}

		/// <inheritdoc />
		public override MainPageViewModel MainContentViewModel
		{
			get { return mainContentViewModel_; }
			set
			{
				// The Equals guard stops the same page from being closed and reopened.
				if (Equals(mainContentViewModel_, value))
					return;

				// The old page closes before the new one opens. Null is allowed on either side.
				mainContentViewModel_?.PageClosing();
				mainContentViewModel_ = value;
				mainContentViewModel_?.PageOpening();
				OnPropertyChanged(nameof(MainContentViewModel));
			}
		}

		public bool WidgetEnabled
		{
			get { return widgetEnabled_; }
			set
			{
				widgetEnabled_ = value;
				OnPropertyChanged(nameof(WidgetEnabled));
			}
		}

		public int CloseBehavior
		{
			get
			{
				// Result codes: logged out gives 0, or 2 when CloseImmediately is set. Logged in
				// with CloseToTray gives 1, or 3 when HideFromTaskBar is set. Logged in without
				// CloseToTray falls back to the logged-out rule.
				if (IsLoggedIn == false)
				{
					if (SharedData.ApplicationSettings.CloseImmediately == false)
						return 0;

					return 2;
				}

				if (SharedData.AshtSettings.CloseToTray)
				{
					if (SharedData.AshtSettings.HideFromTaskBar == false)
						return 1;

					return 3;
				}

				if (SharedData.ApplicationSettings.CloseImmediately == false)
					return 0;

				return 2;
			}
		}

		public bool ShowTaskBarState
		{
			// Example: with HideFromTaskBar off this is true even if the field is false. With it
			// on, only the field decides.
			get { return showTaskBarState_ || SharedData.AshtSettings.HideFromTaskBar == false; }
			set
			{
				showTaskBarState_ = value;
				OnPropertyChanged(nameof(ShowTaskBarState));
			}
		}

		#endregion

		// Methods.
		#region Methods.

		protected override void MasterPageViewController_MasterPageUpdateRequested(object sender, MasterPageUpdateRequestedEventArgs e)
		{
			// The whole handler is posted to the dispatcher, and the base handler runs inside it,
			// after the client's own changes.
			Dispatcher.InvokeAsync(() =>
			{
				if (e.RequestedMasterPage == MasterPage.ContentPage)
				{
					// A new content page is created for every ContentPage request and replaces the
					// stored reference.
					clientContentPageViewModel_ = ashtViewModelFactory_.CreateClientContentPageViewModel();
					MainContentViewModel = clientContentPageViewModel_;

					StatusBar.IsLoggedIn = true;
					ShortcutBar.IsLoggedIn = true;
					
					IsLoggedIn = true;

					if (SharedData.AshtSettings.StartMinimized)
						windowStateHandler_.RequestMinimize();
				}
				else if (e.RequestedMasterPage == MasterPage.LogOffPage)
				{
					// Log-off only touches Extended mode; Default stays as it is.
					if (clientModeHandler_.CurrentClientMode == ClientMode.Extended)
						clientModeHandler_.CurrentClientMode = ClientMode.Default;
				}

				// Runs for every requested master page, after the branches above.
				base.MasterPageViewController_MasterPageUpdateRequested(sender, e);
			});
		}

		protected override void OnIsLoggedInChanged()
		{
			base.OnIsLoggedInChanged();

			// Goes through the property setter so a change notification is raised.
			WidgetEnabled = IsLoggedIn;
			OnPropertyChanged(nameof(CloseBehavior));
			OnPropertyChanged(nameof(ShowTaskBarState));
			OnPropertyChanged(nameof(CloseImmediately));
		}

		protected override void OnSettingsChangedMessageReceived(SettingsChangedMessage message)
		{
			base.OnSettingsChangedMessageReceived(message);
			OnPropertyChanged(nameof(CloseBehavior));
			OnPropertyChanged(nameof(ShowTaskBarState));
			OnPropertyChanged(nameof(CloseImmediately));
			OnPropertyChanged(nameof(WidgetEnabled));
		}

		private void OnJournalRecordUpdateMessageReceived(JournalRecordUpdateMessage message)
		{
			// Just force the update of the main window tray icon when journal change is requested
			if (message.SourceHandler == JournalSourceHandler.DetailRecordHandler)
				hasMissedCallsDetailRecords_ = message.LatestMissedRecords.Any();
			else if (message.SourceHandler == JournalSourceHandler.VoiceMailHandler)
				hasMissedVoiceMailRecords_ = message.LatestMissedRecords.Any();
				
			OnPropertyChanged(nameof(ApplicationNotifyIcon));
		}

		private void ClientModeHandler__ClientViewModeChanged(object sender, ItemEventArgs<ClientView> e)
		{
			// Ignored while logged out, when no content page has been installed by the
			// content-page request.
			if (IsLoggedIn == false)
				return;

			if (Dispatcher.CheckAccess() == false)
			{
				// Re-posts itself with the same arguments onto the dispatcher thread and stops, so
				// the body below only runs on that thread.
				Dispatcher.BeginInvoke(new ItemEventHandler<ClientView>(ClientModeHandler__ClientViewModeChanged), sender, e);
				return;
			}

			Logger.Debug("Changing to [{0}]", e.Item);
			// If this page is already the main content, the setter's Equals guard makes this a
			// no-op.
			MainContentViewModel = clientContentPageViewModel_;
		}

		#endregion
	}
}
