/*
 * Hosts the ring tone sub-pages and creates the general settings page or the assignment page on
 * demand from a ClientRingToneSettingsWorkPageItem value through the view model factory. Work
 * items are initialised once, in the constructor, with RingToneSettings.
 */
using System;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels;

namespace Tallavel.Access.Client.ViewModels.Settings
{
	//#########################################################################
	public sealed class ClientRingToneSettingsWorkItemPageViewModel : WorkPageBaseViewModel<ClientRingToneSettingsWorkPageItem>
	{
    //+++++++++++++++++++++++++++++++++++++++++
	  private readonly IAshtViewModelFactory ashtViewModelFactory_;

    //-----------------------------------------
		public ClientRingToneSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, IAshtViewModelFactory ashtViewModelFactory)
      : base(logger, dispatcher)
    {
      ashtViewModelFactory_ = ashtViewModelFactory;
      InitWorkItems(ClientRingToneSettingsWorkPageItem.RingToneSettings);
    }

    public override string DisplayName => nameof(ClientRingToneSettingsWorkItemPageViewModel);

    protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(ClientRingToneSettingsWorkPageItem requestedViewModel)
		{
			switch (requestedViewModel)
			{
				case ClientRingToneSettingsWorkPageItem.RingToneSettings:
					// Each call returns whatever the factory builds; this page keeps no reference
					// of its own to it.
					return ashtViewModelFactory_.CreateClientRingToneGeneralSettingsWorkItemPageViewModel();

				case ClientRingToneSettingsWorkPageItem.RingToneAssignment:
					return ashtViewModelFactory_.CreateClientRingToneAssignmentSettingsWorkItemPageViewModel();

				default:
					// Item values without a case throw rather than produce a null page.
					throw new ArgumentOutOfRangeException(nameof(requestedViewModel), requestedViewModel, null);
			}
		}
	}
}
