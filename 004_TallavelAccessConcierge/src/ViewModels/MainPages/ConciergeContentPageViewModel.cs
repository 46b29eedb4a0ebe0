/*
 * Concierge main page. The constructor builds the service panel, direct-dial, alarm bar and
 * call-list children once from the concierge factory, while work pages are created fresh for each
 * requested kind. Direct-dial visibility starts from the stored setting and afterwards follows
 * SettingsChangedMessage broadcasts for that one setting. PageClosing removes the settings
 * subscription, runs the base closing and then lets the direct-dial child drop its own call-list
 * subscription.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.WorkPageViewController;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.Concierge.ViewModels.DirectDial;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using ChangedSetting = Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages.ChangedSetting;

namespace Tallavel.Access.Concierge.ViewModels.MainPages
{
	public sealed class ConciergeContentPageViewModel : ContentPageViewModel
	{
		private readonly IAscViewModelFactory ascViewModelFactory_;
		private readonly IMessageManager messageManager_;
		private bool isDirectDialVisible_;

		public ConciergeContentPageViewModel(ILogger loggerParam, AppCommons appCommons, Dispatcher dispatcher,
			SharedData sharedData,
			ICommonsControllerFactory commonsControllerFactory, IAscViewModelFactory ascViewModelFactory,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			ISessionContainer sessionContainer,
			IMessageManager messageManager)
			: base(loggerParam, appCommons, dispatcher, commonsControllerFactory, clientSharedViewModelFactory, sessionContainer)
		{
			ascViewModelFactory_ = ascViewModelFactory;
			messageManager_ = messageManager;

			// The children are created once here and kept for the lifetime of this page.
			ServicePanel = ascViewModelFactory.CreateConciergeServicePanelViewModel();
			DirectDial = ascViewModelFactory.CreateDirectDialViewModel();
			AlarmBar = ascViewModelFactory_.CreateConciergeAlarmBarViewModel();
			CallList = ascViewModelFactory_.CreateConciergeCallListViewModel();

			// Only the initial value comes from shared settings; later changes arrive as messages.
			IsDirectDialVisible = sharedData.AscSettings.DisplayDirectDial;

			messageManager.Subscribe<SettingsChangedMessage>(this, SettingsChangedMessageReceived);
		}

		public DirectDialViewModel DirectDial { get; }
		
		public bool IsDirectDialVisible
		{
			get => isDirectDialVisible_;
			set => SetProperty(ref isDirectDialVisible_, value);
		}

		/// <summary>
		/// Settings, Communication, Camera and System pages come from the concierge factory;
		/// ClientInfo, Automation, Contacts and Journal come from the shared factory. None yields
		/// null, and any unlisted value throws ArgumentOutOfRangeException.
		/// </summary>
		protected override WorkPageBaseViewModel CreateWorkViewModel(
			WorkPageContent requestedWorkPageContent)
		{
			WorkPageBaseViewModel workPageBaseViewModel = null;

			switch (requestedWorkPageContent)
			{
				case WorkPageContent.None:
					break;

				case WorkPageContent.Settings:
					workPageBaseViewModel = ascViewModelFactory_.CreateConciergeSettingsWorkPageViewModel();
					break;

				case WorkPageContent.ClientInfo:
					workPageBaseViewModel = ClientSharedViewModelFactory.CreateClientInfoWorkPageViewModel();
					break;

				case WorkPageContent.Communication:
					workPageBaseViewModel = ascViewModelFactory_.CreateConciergeCommunicationWorkPageViewModel();
					break;

				case WorkPageContent.Camera:
					workPageBaseViewModel = ascViewModelFactory_.CreateVideoWorkPageViewModel();
					break;

				case WorkPageContent.System:
					workPageBaseViewModel = ascViewModelFactory_.CreateSystemFunctionsWorkPageViewModel();
					break;

				case WorkPageContent.Automation:
					workPageBaseViewModel = ClientSharedViewModelFactory.CreateAutomationWorkPageViewModel();
					break;

				case WorkPageContent.Contacts:
					workPageBaseViewModel = ClientSharedViewModelFactory.CreateAddressBookWorkPageViewModel();
					break;

				case WorkPageContent.Journal:
					workPageBaseViewModel = ClientSharedViewModelFactory.CreateJournalWorkPageViewModel();
					break;

				default:
					throw new ArgumentOutOfRangeException(nameof(requestedWorkPageContent), requestedWorkPageContent, null);
			}

			return workPageBaseViewModel;
		}

		public override void PageClosing()
		{
			// Unsubscribes first, so a settings message arriving during or after closing no longer
			// changes visibility.
			messageManager_?.Unsubscribe<SettingsChangedMessage>(this);
			base.PageClosing();
			
			// Also closes the direct-dial child, so it stops reacting to call-list updates once
			// the page is gone.
			DirectDial?.PageClosing();
		}

		private void SettingsChangedMessageReceived(SettingsChangedMessage message)
		{
			// Only the direct-dial setting is handled; any other changed setting is ignored.
			if (message.ChangedSetting != ChangedSetting.DisplayDirectDial)
				return;

			// The field is written directly and the notification is raised whatever the previous
			// value was.
			isDirectDialVisible_ = message.BooleanValue;
			OnPropertyChanged(nameof(IsDirectDialVisible));
		}
	}
}
