/*
 * Hosts the camera settings sub-pages and builds each one on demand from a
 * CameraSettingsWorkPageItem value through two view model factories. When the general sub-page is
 * created, this page subscribes weakly to its CameraCustomModeChanged event. Each time that event
 * fires, DisplayCustomSortList is re-announced so views re-read UseCustomSortInLiveMode from the
 * shared video settings.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
	public sealed class ClientCameraSettingsWorkItemPageViewModel : WorkPageBaseViewModel<CameraSettingsWorkPageItem>
	{
		//+++++++++++++++++++++++++++++++++++++++++
		private readonly IAshtViewModelFactory ashtViewModelFactory_;
		private readonly IClientSharedViewModelFactory clientSharedViewModelFactory_;
		private readonly ISettingsHandler settingsHandler_;

		//-----------------------------------------
		public ClientCameraSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, IAshtViewModelFactory ashtViewModelFactory, IClientSharedViewModelFactory clientSharedViewModelFactory, ISettingsHandler settingsHandler)
			: base(logger, dispatcher)
		{
			ashtViewModelFactory_ = ashtViewModelFactory;
			clientSharedViewModelFactory_ = clientSharedViewModelFactory;
			settingsHandler_ = settingsHandler;
		}

		public override string DisplayName => nameof(ClientCameraSettingsWorkItemPageViewModel);
		
		/// <summary>
		/// Read live from the settings on every get and has no backing field, so bindings only see
		/// a change when PropertyChanged is raised for it.
		/// </summary>
		public bool DisplayCustomSortList => settingsHandler_.VideoSettings.UseCustomSortInLiveMode;

		public override void PageOpening()
		{
			// Work items are initialised before the base opening logic runs.
			InitWorkItems(CameraSettingsWorkPageItem.ClientCameraSettings);
			base.PageOpening();
		}

		protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(CameraSettingsWorkPageItem requestedViewModel)
		{
			switch (requestedViewModel)
			{
				case CameraSettingsWorkPageItem.ClientCameraSettings:
					var generalSettingsViewModel = ashtViewModelFactory_.CreateClientCameraGeneralSettingsWorkItemPageViewModel();
					// A weak subscription: the general page's event does not keep this page alive
					// through the handler.
					WeakEventManager<ClientCameraGeneralSettingsWorkItemPageViewModel, EventArgs>.AddHandler(
						generalSettingsViewModel,
						nameof(ClientCameraGeneralSettingsWorkItemPageViewModel.CameraCustomModeChanged),
						ClientCameraGeneralSettingsWorkItemPageViewModel_CameraCustomModeChanged);

					return generalSettingsViewModel;

				case CameraSettingsWorkPageItem.CustomObservationList:
					return clientSharedViewModelFactory_.CreateCameraSettingsObservationListWorkItemPageViewModel();

				default:
					// Any item value without a case here throws instead of returning null.
					throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
			}
		}

		private void ClientCameraGeneralSettingsWorkItemPageViewModel_CameraCustomModeChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(DisplayCustomSortList));
		}
	}
}
