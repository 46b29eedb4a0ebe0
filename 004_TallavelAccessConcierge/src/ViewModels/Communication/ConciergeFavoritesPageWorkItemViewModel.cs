/*
 * Extends the favorites page with door-function and call-rerouting favorites and with handing
 * calls on by drag and drop. Opening queues work on the dispatcher. Under a lock shared by all
 * instances, that work opens the base page, brings the door-function and call-rerouting favorites
 * in line with the handlers' current lists, and then enables dropping. Slider changes toggle door
 * functions or rerouting through their handlers, while contact-card types go to the base class.
 * Selecting a contact card decides whether it may be dragged, and dropping a call on a card
 * deflects or transfers the call.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tallavel.Access.Concierge.ViewModels.Communication
{
	public class ConciergeFavoritesPageWorkItemViewModel
		: FavoritesPageWorkItemViewModel
	{
		#region Private Fields

		private readonly IDoorFunctionHandler doorFunctionHandler_;

		private readonly ICallReroutingHandler callReroutingHandler_;

		/// <summary>
		/// Static, so one lock covers every instance of this class. Two pages opening at the same
		/// time cannot interleave the base open and the two synchronizations.
		/// </summary>
		private static readonly object conciergeFavoriteViewModelListBlock_ = new object();

		private bool dragIsPossible_;

		private bool dropIsPossible_;

		#region Constructor

		public ConciergeFavoritesPageWorkItemViewModel(ILogger logger,
			Dispatcher dispatcher,
			AppCommons appCommons,
			ISessionContainer sessionContainer,
			IMessageManager messageManager,
			IContextMenuFactory contextMenuFactory)
			: base(
				logger,
				dispatcher,
				appCommons,
				sessionContainer,
				messageManager,
				contextMenuFactory
			)
		{
			doorFunctionHandler_ = sessionContainer.GetDoorFunctionHandler();
			callReroutingHandler_ = sessionContainer.GetCallReroutingHandler();
			DroppedCommand = new SmartRelayCommand<DragDropObject>(
				ExecuteDroppedCommand
			);
		}
		#endregion Constructor

		#endregion Private Fields

		#region Public Properties
		/// <summary>
		/// Sets and gets the property <see cref="ConciergeFavoritesPageWorkItemViewModel.DroppedCommand"/>.
		/// </summary>
		public ICommand DroppedCommand { get; }

		/// <summary>
		/// Sets and gets the property <see cref="ConciergeFavoritesPageWorkItemViewModel.DragIsPossible"/>.
		/// </summary>
		public bool DragIsPossible
		{
			get => dragIsPossible_;
			set => SetProperty(ref dragIsPossible_, value);
		}

		/// <summary>
		/// Sets and gets the property <see cref="ConciergeFavoritesPageWorkItemViewModel.DropIsPossible"/>.
		/// </summary>
		public bool DropIsPossible
		{
			get => dropIsPossible_;
			set => SetProperty(ref dropIsPossible_, value);
		}
		#endregion Public Properties

		#region Public Methods
		public override void PageOpening()
		{
			// InvokeAsync only queues the work, so PageOpening returns before the favorites are
			// synchronized and before DropIsPossible becomes true.
			Dispatcher.InvokeAsync(() =>
			{
				lock (conciergeFavoriteViewModelListBlock_)
				{
					base.PageOpening();

					// Each favorite type is synchronized separately. The current favorites of that
					// type are compared with the handler's list filtered to IsFavorite.
					SynchronizeDoorFunctionFavorites(
						GetSpecifiedViewModels(FavoriteType.DoorFunction));
					SynchronizeCallReroutingFavorites(
						GetSpecifiedViewModels(FavoriteType.CallRerouting));

					DropIsPossible = true;
				}
			});
		}
		#endregion Public Methods

		#region Protected Methods
		protected override void ChangeSliderValueExecution(
			IFavoriteViewModel favoriteViewModel)
		{
			// The favorite type decides which handler acts. Undefined is ignored, and any value
			// not listed here throws ArgumentOutOfRangeException.
			switch (favoriteViewModel.FavoriteType)
			{
				case FavoriteType.DoorFunction:
					// Read-only or transitioning door functions are skipped, so a slider move
					// during a switch already in progress is not sent. The requested value is the
					// inverse of Value, so false becomes true.
					if (favoriteViewModel is DoorFunctionViewModel doorFunctionViewModel
						&& !doorFunctionViewModel.IsReadOnly
						&& !doorFunctionViewModel.IsTransitioning)
					{
						doorFunctionHandler_.SwitchDoorFunction(
							doorFunctionViewModel,
							!doorFunctionViewModel.Value
						);
					}
					break;

				case FavoriteType.CallRerouting:
					// Rerouting needs a non-empty StoredValue. Without one the slider change does
					// nothing, even when the rerouting is active and would only be turned off.
					if (favoriteViewModel is CallReroutingViewModel callReroutingViewModel
						&& !callReroutingViewModel.IsReadOnly
						&& !callReroutingViewModel.IsTransitioning
						&& !string.IsNullOrEmpty(callReroutingViewModel.StoredValue))
					{
						// Active rerouting is turned off. Inactive rerouting is turned on with the
						// stored value as its argument.
						if (callReroutingViewModel.IsActive)
						{
							callReroutingHandler_.DeactivateCallRerouting(
								callReroutingViewModel
							);
						}
						else
						{
							string storedValue = callReroutingViewModel.StoredValue;
							callReroutingHandler_.ActivateCallRerouting(
								callReroutingViewModel,
								storedValue
							);
						}
					}
					break;

				case FavoriteType.VCard:
				case FavoriteType.VCardFunction:
				case FavoriteType.VCardPriority:
					// In these cases, the call is passed to the base class.
					base.ChangeSliderValueExecution(favoriteViewModel);
					break;

				case FavoriteType.Undefined:
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Only a favorite of type VCard that is also a VCardViewModel reaches the base class. Null
		/// or other types clear DragIsPossible and skip the base call. A VCard-typed favorite of
		/// another class changes nothing.
		/// </summary>
		protected override void SelectedFavoriteViewModelAfterUpdate(
			IFavoriteViewModel favoriteViewModel)
		{
			// If specific and the type VCard
			if (favoriteViewModel != null &&
				favoriteViewModel.FavoriteType == FavoriteType.VCard)
			{
				if (favoriteViewModel is VCardViewModel vCardViewModel)
				{
					// Check prerequisite
					if (!vCardViewModel.IsUserVCard &&
						vCardViewModel.VCardStatus !=
							VCardViewModelStatus.NotRegistered &&
						!vCardViewModel.IsDoNotDisturbed)
					{
						// Dragging is allowed only for a card that is not the user's own, is
						// registered and is not on do-not-disturb.
						DragIsPossible = true;
					}
					else
					{
						DragIsPossible = false;
					}

					base.SelectedFavoriteViewModelAfterUpdate(favoriteViewModel);
				}
			}
			else
			{
				DragIsPossible = false;
			}
		}
		#endregion Protected Methods

		#region Private Methods
		/// <summary>
		/// Keys the handler's favorite door functions by Key so they match the shape of the current
		/// favorites, then lets SynchronizeFavorites compare the two dictionaries. ToDictionary
		/// throws if two favorites share a Key.
		/// </summary>
		private void SynchronizeDoorFunctionFavorites(
			Dictionary<string, IFavoriteViewModel> getSpecifiedViewModels
		)
		{
			// Parse our full info into a dictionary that is the same as current 
			// favorite view models.
			Dictionary<string, IFavoriteViewModel> buildViewModelDictionary =
				doorFunctionHandler_.DoorFunctionList
					.Where(x => x.IsFavorite)
					.ToDictionary(x => x.Key, x => (IFavoriteViewModel)x);

			// We pass this dictionaries to a sync method. Those two dictionaries
			// will be compared, and it will adapt our "favoriteViewModelList_"
			// as far as otherwise necessary.
			SynchronizeFavorites(
				getSpecifiedViewModels,
				buildViewModelDictionary
			);
		}

		/// <summary>
		/// Works like the door-function variant, but takes its source from
		/// CallReroutingViewModelItemList.
		/// </summary>
		private void SynchronizeCallReroutingFavorites(
			Dictionary<string, IFavoriteViewModel> getSpecifiedViewModels
		)
		{
			// Parse our full info into a dictionary that is the same as current 
			// favorite view models.
			Dictionary<string, IFavoriteViewModel> buildViewModelDictionary =
				callReroutingHandler_.CallReroutingViewModelItemList
					.Where(x => x.IsFavorite)
					.ToDictionary(x => x.Key, x => (IFavoriteViewModel)x);

			// We pass this dictionaries to a sync method. Those two dictionaries
			// will be compared, and it will adapt our "favoriteViewModelList_"
			// as far as otherwise necessary.
			SynchronizeFavorites(
				getSpecifiedViewModels,
				buildViewModelDictionary
			);
		}

		/// <summary>
		/// Applies the same drop rules as the contact list page: a call dropped on another user's
		/// registered card that is not on do-not-disturb, is not a virtual owner and has a
		/// different call number. This version uses the inherited CallHandler.
		/// </summary>
		private void ExecuteDroppedCommand(DragDropObject dragDropObject)
		{
			if (dragDropObject == null)
			{
				return;
			}

			if (dragDropObject.DragObject == null || dragDropObject.DropObject == null)
			{
				return;
			}

			if (!(dragDropObject.DropObject is VCardViewModel dropVCardViewModel))
			{
				return;
			}

			if (!(dragDropObject.DragObject is CallViewModel dragCallViewModel))
			{
				return;
			}

			// Check prerequisite
			if (dropVCardViewModel.IsUserVCard ||
				dropVCardViewModel.EntityType == VCardViewModelType.VirtualOwner ||
				dropVCardViewModel.CallNumber.Equals(
					dragCallViewModel.CallNumber,
					StringComparison.OrdinalIgnoreCase
				) ||
				dropVCardViewModel.IsDoNotDisturbed ||
				dropVCardViewModel.VCardStatus == VCardViewModelStatus.NotRegistered
			)
			{
				// Is not permitted, invalid
				return;
			}

			// Deflection is tried first, then an unattended transfer. If neither is allowed, the
			// drop does nothing.
			if (CallHandler.CanDeflectCall(dragCallViewModel))
			{
				CallHandler.DeflectCall(dragCallViewModel, dropVCardViewModel.CallNumber);
			}
			else if (CallHandler.CanUnattendedCallTransfer(
				dragCallViewModel,
				dropVCardViewModel.CallNumber
			))
			{
				CallHandler.UnattendedCallTransfer(
					dragCallViewModel,
					dropVCardViewModel.CallNumber
				);
			}
		}
		#endregion Private Methods
	}
}
