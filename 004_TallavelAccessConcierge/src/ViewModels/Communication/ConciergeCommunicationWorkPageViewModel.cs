using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.ClientShared.ViewModels.Video;
using Tallavel.Access.Concierge.ViewModels.ActiveCallArea;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using System;
using System.Windows.Threading;
using Tallavel.Access.Concierge.ViewModels.ActiveCameraArea;

namespace Tallavel.Access.Concierge.ViewModels.Communication
{
	/// <summary>
	/// Concierge work page: the shared communication page plus an optional door camera area and a
	/// concierge call area.
	/// </summary>
	public sealed class ConciergeCommunicationWorkPageViewModel
		: CommunicationWorkPageViewModel
	{
		#region Private Fields

		private readonly IAscViewModelFactory ascViewModelFactory_;

		private ActiveCameraAreaViewModel activeCameraArea_;

		private bool isActiveCameraVideoHidden_;

		public ConciergeCommunicationWorkPageViewModel(
			ILogger logger,
			Dispatcher dispatcher,
			SharedData sharedData,
			IAscViewModelFactory ascViewModelFactory,
			IClientSharedViewModelFactory clientSharedViewModelFactory,
			IMessageManager messageManager
		)
			: base(
				logger,
				dispatcher,
				sharedData,
				clientSharedViewModelFactory,
				messageManager
			)
		{
			// If this statement is true, it must be enabled at this point.
			EnableFavorites = true;

			// Must be set before anything calls CreateWorkPageBaseViewModel, which dereferences
			// this field.
			ascViewModelFactory_ = ascViewModelFactory;

			// Copy the settings once because this should not be changed after login.
			IsActiveCameraVideoHidden = sharedData.AscSettings
				.HideHomeObservation;

			if (!IsActiveCameraVideoHidden)
			{
				ActiveCameraArea = ascViewModelFactory.CreateActiveCameraAreaViewModel();
				OnPropertyChanged(nameof(ActiveCameraArea));
			}

			ActiveCallArea = ascViewModelFactory.CreateConciergeActiveCallAreaViewModel();

			InitWorkItems(CommunicationWorkPageItem.Contacts);
		}

		#endregion Private Fields

		#region Public Properties

		public override string DisplayName => $"{nameof(ConciergeCommunicationWorkPageViewModel)}";

		public ActiveCameraAreaViewModel ActiveCameraArea
		{
			get => activeCameraArea_;
			set
			{
				activeCameraArea_ = value;
				OnPropertyChanged(nameof(ActiveCameraArea));
			}
		}

		/// <summary>
		/// Sets and gets the property <see cref="ConciergeCommunicationWorkPageViewModel.ActiveCallArea"/>.
		/// </summary>
		public ConciergeActiveCallAreaViewModel ActiveCallArea { get; }

		/// <summary>
		/// Sets and gets the property <see cref="ConciergeCommunicationWorkPageViewModel.IsActiveCameraVideoHidden"/>.
		/// </summary>
		public bool IsActiveCameraVideoHidden
		{
			get => isActiveCameraVideoHidden_;
			set => SetProperty(ref isActiveCameraVideoHidden_, value);
		}

		#endregion Public Properties

		#region Public Methods

		public override void PageOpening()
		{
			base.PageOpening();

			// Read again on every opening, so the flag can differ from the value copied in the
			// constructor.
			IsActiveCameraVideoHidden = SharedData.AscSettings
				.HideHomeObservation;

			if (!IsActiveCameraVideoHidden)
			{
				// If the area was not built in the constructor, it is built here before it is
				// opened.
				if (activeCameraArea_ == null)
				{
					activeCameraArea_ = ascViewModelFactory_.CreateActiveCameraAreaViewModel();
					OnPropertyChanged(nameof(ActiveCameraArea));
				}
				activeCameraArea_.PageOpening();
			}
			else if (activeCameraArea_ == null)
			{
				// When hidden, the area is built once so the binding has an object. It is not
				// opened, so no camera events are subscribed.
				activeCameraArea_ = ascViewModelFactory_.CreateActiveCameraAreaViewModel();
				OnPropertyChanged(nameof(ActiveCameraArea));
			}

			ActiveCallArea?.PageOpening();

			// Raised unconditionally so the view re-reads the flag even when it did not change.
			OnPropertyChanged(nameof(IsActiveCameraVideoHidden));
		}

		public override void PageClosing(bool isShutDown = false)
		{
			base.PageClosing(isShutDown);

			// Uses the flag set in PageOpening, so only an area that was opened is closed.
			if (!IsActiveCameraVideoHidden)
			{
				// We need to dispose the resources from live video control
				// So we check if the viewmodel is not null to check the state and call the dispose function
				activeCameraArea_?.PageClosing(isShutDown);
			}

			ActiveCallArea?.PageClosing(isShutDown);
		}
		#endregion Public Methods

		#region Protected Methods

		protected override WorkItemPageBaseViewModel CreateWorkPageBaseViewModel(CommunicationWorkPageItem requestedViewModel)
		{
			// Create the view model handler
			switch (requestedViewModel)
			{
				case CommunicationWorkPageItem.Contacts:
					return ascViewModelFactory_.CreateConciergeContactListPageWorkItemViewModel();

				case CommunicationWorkPageItem.Favorites:
					return ascViewModelFactory_.CreateConciergeFavoritesPageWorkItemViewModel();

				// Only Contacts and Favorites exist on this page; any other item throws.
				default:
					throw new ArgumentOutOfRangeException(
						nameof(requestedViewModel),
						requestedViewModel,
						null
					);
			}
		}

		#endregion Protected Methods
	}
}
