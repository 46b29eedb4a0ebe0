/*
 * Backs the contact list page by exposing the vCard handler's collection, toggling favorites,
 * starting a call on a row double-click and building context menus for a contact. Selecting a
 * non-null contact broadcasts an indirect selection message through the message manager. The
 * constructor subscribes to the call handler's VCardOperationExecuted event, whose handler clears
 * the selection on the dispatcher. That subscription is removed only by a shutdown PageClosing or
 * by Dispose, so an ordinary close and reopen keeps a single handler. The favorites flag is read
 * from the shared settings at construction and again on every opening.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.ClientShared.ViewModels.Communication
{
    public class ContactListPageWorkItemViewModel : ContextMenuWorkItemPageBaseViewModel<VCardViewModel>, IDisposable
    {
        #region Fields
        
        private readonly IMessageManager messageManager_;
        private readonly ICallHandler callHandler_;

        private bool isFavoritesEnabled_;
        private bool dropIsPossible_;
        /// <summary>
        /// Makes Dispose detach the event at most once.
        /// </summary>
        private bool isDisposed_;

        private VCardViewModel selectedVCardViewModel_;

        #endregion

        #region Constructors

        public ContactListPageWorkItemViewModel(ILogger logger, Dispatcher dispatcher, SharedData sharedData,
            AppCommons appCommons, ISessionContainer sessionContainer, IMessageManager messageManager, IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            SharedData = sharedData;
            // Both handlers are fetched once here from the session container and kept for the life
            // of the instance.
            VCardHandler = sessionContainer.GetVCardHandler();
            callHandler_ = sessionContainer.GetCallHandler();
            messageManager_ = messageManager;
            ContextMenuFactory = contextMenuFactory;
            
            FavoriteChangedCommand = new SmartRelayCommand<VCardViewModel>(ExecuteFavoriteChangedCommand);
            // A double-click returns without calling when the app type is COMMUNITY and the
            // contact is do-not-disturbed, when the contact is already in the Calling state, or
            // when CanCall rejects its number. Only otherwise does InitiateCall run with the
            // contact's CallNumber.
            RowDoubleClickCommand = new SmartRelayCommand<VCardViewModel>(model =>
            {
                if (appCommons.AppType == AppType.COMMUNITY && model.IsDoNotDisturbed)
                {
                    return;
                }

                if (model.VCardStatus == VCardViewModelStatus.Calling)
                {
                    return;
                }

                if (!callHandler_.CanCall(model.CallNumber))
                {
                    return;
                }

                callHandler_.InitiateCall(model.CallNumber);
            });
            
            callHandler_.VCardOperationExecuted += CallHandler__VCardOperationExecuted;

            IsFavoriteEnabled = sharedData.ApplicationSettings.EnableFavorites;
            // Context menus are filled only for the ARK app type, and FillContextActions checks
            // this flag.
            IsContextMenuEnabled = appCommons.AppType == AppType.ARK;

        }
        #endregion
        
        #region ICommands
        
        public ICommand FavoriteChangedCommand { get; }
        public ICommand GotFocusCommand { get; } 
        public ICommand DroppedCommand { get; protected set; }

        #endregion
        
        #region Overrides of WorkItemPageBaseViewModel

        /// <inheritdoc />
        public override string DisplayName => nameof(ContactListPageWorkItemViewModel);

        #endregion
        
        #region Public Properties

        public ObservableCollection<VCardViewModel> VCardListing => VCardHandler.VCards;

        public bool IsFavoriteEnabled
        {
            get => isFavoritesEnabled_;
            set
            {
                isFavoritesEnabled_ = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
            }
        }
        
        public VCardViewModel SelectedVCardViewModel
        {
            get => selectedVCardViewModel_;
            set
            {
                selectedVCardViewModel_ = value;
                OnPropertyChanged(nameof(SelectedVCardViewModel));
                // Only a non-null selection is broadcast, so the reset done by the call-handler
                // event sends no message.
                if (value != null)
                {
                    messageManager_.Send(CommunicationSelectionChangedMessage.Create(this,
                        SelectionType.Indirect, value));
                }
            }
        }

        public bool DropIsPossible
        {
            get => dropIsPossible_;
            set => SetProperty(ref dropIsPossible_, value);
        }

        #endregion

        #region Protected Properties

        protected IVCardHandler VCardHandler { get; }
        protected SharedData SharedData { get; }
        protected IContextMenuFactory ContextMenuFactory { get; }

        #endregion

        #region Overrides of WorkPageViewModel

        /// <inheritdoc />
        public override void PageOpening()
        {
            base.PageOpening();

            // Re-read on each opening so that a settings change made while the page was closed is
            // shown.
            IsFavoriteEnabled = SharedData.ApplicationSettings.EnableFavorites;
        }

        /// <inheritdoc />
        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);

            ContextActions.Clear();
            // A normal close keeps the VCardOperationExecuted subscription, so the selection is
            // still reset while the page is hidden; only a shutdown removes it here.
            if (!isShutDown)
            {
                return;
            }

            if (callHandler_ != null)
            {
                callHandler_.VCardOperationExecuted -= CallHandler__VCardOperationExecuted;
            }
        }

        #endregion

        #region Implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Overrides of ContextMenuWorkItemPageBaseViewModel

        protected override void FillContextActions(VCardViewModel contextItem)
        {
            // A null item leaves the current actions as they are. Otherwise the list is cleared
            // first so actions don't pile up across calls, and it stays empty when the menu is
            // disabled.
            if (contextItem == null)
            {
                return;
            }

            ContextActions.Clear();
            if (!IsContextMenuEnabled)
            {
                return;
            }

            var list = ContextMenuFactory.CreateContextMenu(contextItem);
            foreach (var contextAction in list)
            {
                ContextActions.Add(contextAction);
            }
        }
        
        #endregion

        #region ICommand Execute Methods

        private void ExecuteFavoriteChangedCommand(VCardViewModel vCardViewModel)
        {
            Logger.Debug("Changing 'IsFavorite' of '{0}'", vCardViewModel.Key);
            // Toggles by the current flag: a favorite is removed, and any other contact is added.
            if (vCardViewModel.IsFavorite)
            {
                VCardHandler.RemoveFromFavorites(vCardViewModel);
            }
            else
            {
                VCardHandler.AddToFavorites(vCardViewModel);
            }
        }
        
        #endregion

        #region Event Handling

        private void CallHandler__VCardOperationExecuted(object sender, EventArgs e)
        {
            // InvokeAsync queues the reset on the dispatcher's thread instead of running it
            // inline, so the setter and its change notification run there whichever thread raised
            // the event.
            Dispatcher.InvokeAsync(() => SelectedVCardViewModel = default);
        }
        
        #endregion

        #region Methods

        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            // The disposed flag is set even when dispose is false, but only a true argument
            // detaches the event.
            if (dispose)
            {
                callHandler_.VCardOperationExecuted -= CallHandler__VCardOperationExecuted;
            }

            isDisposed_ = true;
        }
        
        #endregion
    }
}
