/*
 * Settings work page for the client that builds its work items on demand. Camera, ring tone and
 * general settings come from the client-specific factory, communication settings come from the
 * shared base, and any other item throws. On shutdown only, closing also closes each stored work
 * item that implements IPageBaseViewModel.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Settings;

using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	public sealed class ClientSettingsWorkPageViewModel : SettingsWorkPageViewModel
	{
		// Fields.
		#region Fields.

		private readonly IAshtViewModelFactory ashtViewModelFactory_;

		#endregion

		// Constructors.
		#region Constructors.
		
		public ClientSettingsWorkPageViewModel(
			ILogger logger,
			Dispatcher dispatcher,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			IAshtViewModelFactory ashtViewModelFactory) : base(logger, dispatcher, clientSharedViewModelFactory)
		{
			// Set before InitWorkItems, because CreateWorkPageBaseViewModel uses this field and
			// base-class setup may call it.
			ashtViewModelFactory_ = ashtViewModelFactory;
			
			InitWorkItems(SettingsWorkPageItem.General);
		}

		#endregion

		// Properties.
		#region Properties.

		public override string DisplayName
		{
			// Display name is a fixed literal equal to the class name.
			get { return "ClientSettingsWorkPageViewModel"; }
		}

		#endregion

		// Methods.
		#region Methods.
		public override void PageOpening()
		{
			base.PageOpening();
		}

		public override void PageClosing(bool isShutDown = false)
		{
			base.PageClosing(isShutDown);

			// A normal close stops after the base call. Only a shutdown continues to the work
			// items.
			if (!isShutDown) return;
			foreach (var workItem in WorkItems)
				(workItem.Value as IPageBaseViewModel)?.PageClosing(isShutDown);
		}

		protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(SettingsWorkPageItem requestedViewModel)
		{
			// Example: General comes from the client factory and Communication from the base. An
			// enum value with no case here throws ArgumentOutOfRangeException.
			switch (requestedViewModel)
			{
				case SettingsWorkPageItem.Camera:
					return ashtViewModelFactory_.CreateClientCameraSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.RingTone:
					return ashtViewModelFactory_.CreateClientRingToneSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.General:
					return ashtViewModelFactory_.CreateClientGeneralSettingsWorkItemPageViewModel();

				case SettingsWorkPageItem.Communication:
					return base.CreateWorkPageBaseViewModel(requestedViewModel);

				default:
					throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
			}
		}
		#endregion
	}
}
