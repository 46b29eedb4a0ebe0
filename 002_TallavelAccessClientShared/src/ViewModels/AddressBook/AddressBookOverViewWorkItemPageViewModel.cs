/*
 * Backs the address book list page and drives contact maintenance from it. Create and update
 * commands, plus the Update Contact context action, do not edit anything themselves; they raise
 * AddUpdatePageRequested with a mode and a contact for the add/update page. Deletion removes the
 * vCard through the inherited VCardHandler and then drops any custom jingle mapping for the
 * number. Dropping a call onto an eligible contact deflects the call when possible, otherwise
 * tries an unattended transfer.
 */
namespace Tallavel.Access.ClientShared.ViewModels.AddressBook
{
    using System;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Ninject.Extensions.Logging;

    using Tallavel.Access.ClientShared.ComponentModel;
    using Tallavel.Access.ClientShared.Miscellaneous;
    using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
    using Tallavel.Access.ClientShared.ViewModels.Communication;
    using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
    using Tallavel.Access.DomainLogic.Controller;
    using Tallavel.Access.DomainLogic.Handler;
    using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
    using CallHandler = Tallavel.Access.DomainLogic.Handler.CallHandler;
    using Tallavel.Access.DomainLogic.Handler.CallHandler;
    using Tallavel.Access.DomainLogic.Handler.VCardHandler;
    using Tallavel.Access.DomainLogic.Miscellaneous;
    using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
    using Tallavel.Access.WebSocketModule.Services.VCardService;

    public class AddressBookOverViewWorkItemPageViewModel : ContactListPageWorkItemViewModel
    {
        private readonly SessionData sessionData_;
        private readonly IAudioReplayHandler audioReplayHandler_;
        private readonly ICallHandler callHandler_;

        public AddressBookOverViewWorkItemPageViewModel(
            ILogger logger,
            Dispatcher dispatcher,
            SharedData sharedData,
            SessionData sessionData,
            AppCommons appCommons,
            ISessionContainer sessionContainer,
            IMessageManager messageManager,
            IContextMenuFactory contextMenuFactory
            )
            : base(logger, dispatcher, sharedData, appCommons, sessionContainer, messageManager, contextMenuFactory)
        {
            sessionData_ = sessionData;
            audioReplayHandler_ = sessionContainer.GetAudioReplayHandler();
            callHandler_ = sessionContainer.GetCallHandler();
            CreateVCardCommand = new SmartRelayCommand(ExecuteCreateVCardCommand, CanCreateVCard);
            UpdateVCardCommand = new SmartRelayCommand<VCardViewModel>(ExecuteUpdateVCardCommand, CanUpdateVCard);
            DeleteVCardCommand = new SmartRelayCommand<VCardViewModel>(ExecuteDeleteVCardCommand, CanDeleteVCard);
            DroppedCommand = new SmartRelayCommand<DragDropObject>(ExecuteDroppedCommand);

            // Enables the drag-and-drop target so ExecuteDroppedCommand receives calls dropped
            // onto contacts.
            DropIsPossible = true;
        }

        public event EventHandler<AddUpdatePageRequestedEventArgs> AddUpdatePageRequested;

        public ICommand CreateVCardCommand { get; }

        public ICommand UpdateVCardCommand { get; }

        public ICommand DeleteVCardCommand { get; }

        public override string DisplayName => nameof(AddressBookOverViewWorkItemPageViewModel);


        protected override void FillContextActions(VCardViewModel contextItem)
        {
            if (!IsContextMenuEnabled)
            {
                return;
            }

            if (null == contextItem)
            {
                return;
            }

            // Cleared first so actions from the previously opened context item do not accumulate.
            ContextActions.Clear();

            // Update Contact opens the edit page in update mode; Delete Contact goes through
            // ExecuteDeleteVCardCommand, which repeats the CanDeleteVCard check.
            var contextMenuItems = ContextMenuFactory.CreateContextMenu(contextItem, true, (action, viewModel) =>
            {
                if (action == AvailableContextAction.UpdateContact)
                {
                    OnAddUpdatePageRequested(AddUpdatePageRequestedEventArgs.Create(RequestedMode.UpdateVCard, viewModel, false));
                }
                else if (action == AvailableContextAction.DeleteContact)
                {
                    ExecuteDeleteVCardCommand(viewModel);
                }
            });
            foreach (var contextMenuItem in contextMenuItems)
            {
                ContextActions.Add(contextMenuItem);
            }
        }

        protected virtual void OnAddUpdatePageRequested(AddUpdatePageRequestedEventArgs e)
        {
            AddUpdatePageRequested?.Invoke(this, e);
        }

        private void ExecuteCreateVCardCommand()
        {
            // A fresh VCardViewModel around an empty VCard; the add page then requires a name and
            // a number before saving.
            OnAddUpdatePageRequested(AddUpdatePageRequestedEventArgs.Create(RequestedMode.AddVCard, new VCardViewModel(new VCard()), false));
        }

        private bool CanCreateVCard()
        {
            return sessionData_.CanEditAddressBook;
        }

        private void ExecuteUpdateVCardCommand(VCardViewModel viewModel)
        {
            OnAddUpdatePageRequested(AddUpdatePageRequestedEventArgs.Create(RequestedMode.UpdateVCard, viewModel, false));
        }

        private bool CanUpdateVCard(VCardViewModel viewModel)
        {
            if (!sessionData_.CanEditAddressBook)
            {
                return false;
            }

            if (null == viewModel)
            {
                return false;
            }

            // Profile entries can never be edited, even with address book rights.
            return viewModel.EntityType != VCardViewModelType.Profile;
        }

        private void ExecuteDeleteVCardCommand(VCardViewModel viewModel)
        {
            // Re-checked because the context menu path calls this method directly, bypassing the
            // command's can-execute.
            if (!CanDeleteVCard(viewModel))
            {
                return;
            }

            var deleted = VCardHandler.RemoveVCard(viewModel);
            // For entries that are not external contacts, a successful removal also clears the
            // favorite flag on the view model.
            if (deleted.IsSuccess && viewModel.EntityType != VCardViewModelType.ExternalContact)
            {
                viewModel.IsFavorite = false;
            }

            // Runs whether or not the vCard removal succeeded, looking up the mapping by call
            // number for direct calls.
            var ringToneMappingResult = audioReplayHandler_.ResolveJingle(viewModel.CallNumber,
                CallHandler.CallType.Direct);
            if (ringToneMappingResult.IsSuccess)
            {
                Logger.Debug("Found a custom jingle for this item, deleting it.");
                var removed = audioReplayHandler_.DeleteUniqueRingToneMapping(ringToneMappingResult.Value);
                if (removed.IsFailure)
                {
                    Logger.Warn("Encountered a problem while trying to delete a custom jingle.{0}{1}", Environment.NewLine, removed.Error);
                }
            }
        }

        private bool CanDeleteVCard(VCardViewModel viewModel)
        {
            if (!sessionData_.CanEditAddressBook || null == viewModel)
            {
                return false;
            }

            if (viewModel.EntityType == VCardViewModelType.Profile)
            {
                return false;
            }

            if (viewModel.EntityType == VCardViewModelType.ExternalContact)
            {
                return true;
            }

            // Reached only for types other than Profile and ExternalContact, which are deletable
            // only when they have add-ons.
            return viewModel.EntityType != VCardViewModelType.ExternalContact && viewModel.HasAddOns;
        }

        public void ExecuteDroppedCommand(DragDropObject dragDropObject)
        {
            if (null == dragDropObject)
            {
                return;
            }

            if (null == dragDropObject.DragObject || null == dragDropObject.DropObject)
            {
                return;
            }

            if (!(dragDropObject.DropObject is VCardViewModel viewModel))
            {
                return;
            }

            if (!(dragDropObject.DragObject is CallViewModel callVm))
            {
                return;
            }

            // Skips targets that cannot take the call: the user's own card, program entries, the
            // number already on the call (compared ignoring case), do-not-disturb and offline
            // contacts.
            if (
                viewModel.IsUserVCard ||
                viewModel.EntityType == VCardViewModelType.Program ||
                viewModel.CallNumber.Equals(callVm.CallNumber, StringComparison.OrdinalIgnoreCase) ||
                viewModel.IsDoNotDisturbed ||
                viewModel.VCardStatus == VCardViewModelStatus.Offline)
            {
                return;
            }

            // Deflection is tried first and ends the method; a transfer is attempted only when the
            // call cannot be deflected.
            if (callHandler_.CanDeflectCall(callVm))
            {
                callHandler_.DeflectCall(callVm, viewModel.CallNumber);
                return;
            }

            if (callHandler_.CanUnattendedCallTransfer(callVm, viewModel.CallNumber))
            {
                callHandler_.UnattendedCallTransfer(callVm, viewModel.CallNumber);
            }
        }
    }
}
