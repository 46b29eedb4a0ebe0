/*
 * Concierge settings page. It calls InitWorkItems with the General item in its constructor and
 * creates settings items on request. Camera, ring-tone and general items come from the concierge
 * factory, communication falls back to the base implementation, and any other item throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Settings;

namespace Tallavel.Access.Concierge.ViewModels.Settings
{
	public sealed class ConciergeSettingsWorkPageViewModel : SettingsWorkPageViewModel
	{
		private readonly IAscViewModelFactory ascViewModelFactory_;

		public ConciergeSettingsWorkPageViewModel(
			ILogger logger,
			Dispatcher dispatcher,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			IAscViewModelFactory ascViewModelFactory)
			: base(logger, dispatcher, clientSharedViewModelFactory)
		{
			ascViewModelFactory_ = ascViewModelFactory;

			InitWorkItems(SettingsWorkPageItem.General);
		}

		public override string DisplayName => "ConciergeSettingsWorkPageViewModel";

		protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(SettingsWorkPageItem requestedViewModel)
		{
			switch (requestedViewModel)
			{
				case SettingsWorkPageItem.Camera:
					return ascViewModelFactory_.CreateConciergeCameraSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.RingTone:
					return ascViewModelFactory_.CreateConciergeRingToneSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.General:
					return ascViewModelFactory_.CreateConciergeGeneralSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.Communication:
					// Communication is the only item delegated to the shared base implementation.
					return base.CreateWorkPageBaseViewModel(requestedViewModel);

				default:
					// Any item not listed above throws here, even one the base class could create.
					throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
			}
		}
	}
}
