/*
 * Main content page of the client that creates the service panel, alarm bar, call list and active
 * call area. Page selection is kept in step with the client mode handler: the empty page (None)
 * means Default mode and any real page means Extended mode. IsExtended and CurrentClientMode are
 * read straight from the handler, so every path that changes the mode raises both notifications.
 * Event subscriptions to the active call area and the handler are added in PageOpening and removed
 * in PageClosing or PageViewClosing. ActiveCallIsLarge is recomputed whenever the call area
 * reports a change.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.Client.ViewModels.ActiveCallArea;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Basics;

using System.Windows.Threading;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;

namespace Tallavel.Access.Client.ViewModels.MainPages
{
	/// <summary>
	/// Main View Model.
	/// </summary>
	public sealed class ClientContentPageViewModel : ContentPageViewModel, IClientViewChangeEnabledViewModel
	{
		#region Fields.

		private readonly IAshtViewModelFactory ashtViewModelFactory_;
		private readonly IClientModeHandler clientModeHandler_;
		/// <summary>
		/// Written directly by UpdateActiveCallIsLarge, which raises its own notification
		/// afterwards.
		/// </summary>
		private bool activeCallIsLarge_;

		#endregion

		// Constructor.
		#region Constructor.

		/// <summary>
		/// Default constructor.
		/// </summary>
		public ClientContentPageViewModel(
            ILogger loggerParam,
            AppCommons appCommons,
            Dispatcher dispatcher,
            ICommonsControllerFactory commonsControllerFactory,
            IAshtViewModelFactory ashtViewModelFactory,
            IClientHandlerFactory clientHandlerFactory,
            IClientSharedViewModelFactory clientSharedViewModelFactory,
            ISessionContainer sessionContainer)
            : base(loggerParam, appCommons, dispatcher, commonsControllerFactory, clientSharedViewModelFactory, sessionContainer)
		{
			// Setting None as the default makes the empty page the home state.
			// ChangeCurrentContentCommandExecute compares against this value.
			DefaultCurrentContent = WorkPageContent.None; // Change default display page.			
			ashtViewModelFactory_ = ashtViewModelFactory;
			ServicePanel = ashtViewModelFactory.CreateClientServicePanelViewModel();
			AlarmBar = ashtViewModelFactory.CreateClientAlarmBarViewModel();
			CallList = ashtViewModelFactory.CreateClientCallListViewModel();
			ActiveCallArea = ashtViewModelFactory.CreateClientActiveCallAreaViewModel();
			// The mode handler is read by several properties and written by page changes. Every
			// one of those members dereferences it, and the null checks below do not cover them.
			clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
			// The work menu's view toggle: the widget window shows and the main window hides.
			ShowWidgetCommand = new SmartRelayCommand(() => clientModeHandler_.CurrentClientView = ClientView.Widget);
        }

		#endregion

		// Properties.
		#region Properties.

		/// <summary>
		/// Gets the active call area view model.
		/// </summary>
		public ClientActiveCallAreaViewModel ActiveCallArea { get; }

		public ClientMode CurrentClientMode
		{
			// Holds no state of its own, so it only refreshes when this class calls
			// OnPropertyChanged for it.
			get { return clientModeHandler_.CurrentClientMode; }
		}

		public bool IsExtended
		{
			get { return clientModeHandler_.CurrentClientMode == ClientMode.Extended; }
		}

		public bool ActiveCallIsLarge
		{
			get { return activeCallIsLarge_; }
			// Uses SetProperty, unlike UpdateActiveCallIsLarge, which writes the field directly.
			set { SetProperty(ref activeCallIsLarge_, value);}
		}

		public ClientViewModel ClientViewModelType => ClientViewModel.FullViewModel;

		public ICommand ShowWidgetCommand { get; }

		#endregion

		// Methods.
		#region Methods.

		public override void PageOpening()
		{
			base.PageOpening();

			// The reset happens before this page subscribes to ClientModeChanged, so any event it
			// raises does not reach ClientModeHandler__ClientModeChanged.
			clientModeHandler_.CurrentClientMode = ClientMode.Default;
			if (ActiveCallArea != null)
			{
				ActiveCallArea.PageOpening();
				// Subscribed after the call area's own PageOpening, so call changes made during
				// that setup do not trigger a recompute. The explicit update below covers them.
				ActiveCallArea.ActiveCallAreaChanged += ActiveCallArea_ActiveCallAreaChanged;
            }

			if (clientModeHandler_ != null)
			{
				clientModeHandler_.ClientModeChanged += ClientModeHandler__ClientModeChanged;
			}

			// Sets the initial value, since no change event has fired yet.
			UpdateActiveCallIsLarge();
		}

		private void ActiveCallArea_ActiveCallAreaChanged(object sender, EventArgs e)
		{
			UpdateActiveCallIsLarge();
		}

		public void PageViewClosing()
		{
			// Mirrors PageClosing but uses ClientAspectModePageClosing instead of
			// base.PageClosing. Removing a handler that is not attached is a no-op, so running
			// both closing paths is harmless for the events.
			ClientAspectModePageClosing();

			if (ActiveCallArea != null)
			{
				ActiveCallArea.PageClosing();
				ActiveCallArea.ActiveCallAreaChanged -= ActiveCallArea_ActiveCallAreaChanged;
			}

			if (clientModeHandler_ != null)
			{
				clientModeHandler_.ClientModeChanged -= ClientModeHandler__ClientModeChanged;
			}
		}

		#endregion

		// Methods.
		#region Methods.

		/// <inheritdoc />
		public override void PageClosing()
		{
			base.PageClosing();

			if (ActiveCallArea != null)
			{
				ActiveCallArea.PageClosing();
				ActiveCallArea.ActiveCallAreaChanged -= ActiveCallArea_ActiveCallAreaChanged;
			}

			if (clientModeHandler_ != null)
			{
				clientModeHandler_.ClientModeChanged -= ClientModeHandler__ClientModeChanged;
			}
		}


		/// <inheritdoc />
		protected override WorkPageBaseViewModel CreateWorkViewModel(WorkPageContent requestedWorkPageContent)
		{
			WorkPageBaseViewModel requestedViewModel;
			// Every real page means Extended mode; only the None case switches back to Default.
			var clientMode = ClientMode.Extended;
			switch (requestedWorkPageContent)
			{
				case WorkPageContent.None: // Return to journal.
					clientMode = ClientMode.Default;
					// None yields no view model, which leaves the work area empty.
					requestedViewModel = null;
					break;
				case WorkPageContent.Settings:
					requestedViewModel = ashtViewModelFactory_.CreateClientSettingsWorkPageViewModel();
					break;
				case WorkPageContent.ClientInfo:
					requestedViewModel = ClientSharedViewModelFactory.CreateClientInfoWorkPageViewModel();
					break;
				case WorkPageContent.Communication:
					requestedViewModel = ashtViewModelFactory_.CreateClientCommunicationWorkPageViewModel();
					break;
				case WorkPageContent.Camera:
					requestedViewModel = ashtViewModelFactory_.CreateClientVideoWorkPageViewModel();
					break;
				case WorkPageContent.System:
					requestedViewModel = ashtViewModelFactory_.CreateSystemFunctionsWorkPageViewModel();
					break;
				case WorkPageContent.Automation:
					requestedViewModel = ClientSharedViewModelFactory.CreateAutomationWorkPageViewModel();
					break;
				case WorkPageContent.Contacts:
					requestedViewModel = ClientSharedViewModelFactory.CreateAddressBookWorkPageViewModel();
					break;
				case WorkPageContent.Journal:
					requestedViewModel = ClientSharedViewModelFactory.CreateJournalWorkPageViewModel();
					break;
				default:
					// Throws before the mode is touched, so an unknown page leaves the client mode
					// unchanged.
					throw new ArgumentOutOfRangeException(nameof(requestedWorkPageContent), requestedWorkPageContent, null);
			}

			// The mode is applied only after a view model was created. The explicit notifications
			// follow because these properties have no backing field here.
			clientModeHandler_.CurrentClientMode = clientMode;
			OnPropertyChanged(nameof(IsExtended));
			OnPropertyChanged(nameof(CurrentClientMode));
			
			return requestedViewModel;
		}

		/// <inheritdoc />
		protected override void ChangeCurrentContentCommandExecute(WorkPageContent requestedPageContent)
		{
			var changeRequest = requestedPageContent;
			// A second request for None while already on the default page is turned into
			// Communication. Example: current content is None and None is requested, so
			// Communication opens and the mode becomes Extended.
			if (requestedPageContent == WorkPageContent.None && WorkPageViewController.CurrentContent == DefaultCurrentContent)
				changeRequest = WorkPageContent.Communication; // Change journal for second Escape key to close active work page.

			Logger.Info("Requesting WorkPage '{0}' to be opened.", changeRequest);
			WorkPageViewController.ChangeWorkPageContent(changeRequest);

			// The mode follows the final request, not the original argument.
			if (changeRequest == WorkPageContent.None)
				clientModeHandler_.CurrentClientMode = ClientMode.Default;
			else
				clientModeHandler_.CurrentClientMode = ClientMode.Extended;

			OnPropertyChanged(nameof(IsExtended));
			OnPropertyChanged(nameof(CurrentClientMode));
		}
		
		private void ClientModeHandler__ClientModeChanged(object sender, ItemEventArgs<ClientMode> ea)
		{
			// Keeps bindings in step when something else changes the mode on the shared handler.
			OnPropertyChanged(nameof(IsExtended));
			OnPropertyChanged(nameof(CurrentClientMode));
		}

		private void UpdateActiveCallIsLarge()
		{
			// Example: no call area or no source call gives false, and split view gives false. A
			// single source call with IsVideoSource true gives true.
			if (ActiveCallArea?.SourceCall == null)
			{
				activeCallIsLarge_ = false;
			}
			else if (ActiveCallArea.ShowSplitView)
			{
				activeCallIsLarge_ = false;
			}
			else
			{
				activeCallIsLarge_ = ActiveCallArea.SourceCall.IsVideoSource;
			}

			// Raised on every recompute, even when the value did not change, because the field is
			// written directly.
			OnPropertyChanged(nameof(ActiveCallIsLarge));
		}

		#endregion
	}
}
