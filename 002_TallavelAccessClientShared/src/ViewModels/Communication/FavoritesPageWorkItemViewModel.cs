/*
 * Base class for a favorites page whose single observable list mixes call (vCard), automation and
 * away favorites taken from three handlers of the session container. On page open, each type is
 * resynced by key against the items the handlers flag as favorites, on the dispatcher and under a
 * static lock. Double-click and slider commands share one action that places a call or toggles a
 * state. Selecting a call favorite is broadcast through the message manager, and a vCard operation
 * on the call handler clears that selection. The event subscription made in the constructor is
 * removed on a shutdown close or on Dispose.
 */
using Ninject;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Communication
{
    public abstract class FavoritesPageWorkItemViewModel :
        ContextMenuWorkItemPageBaseViewModel<IFavoriteViewModel>,
        IDisposable
    {
        private readonly AppCommons appCommons_;
        private readonly IVCardHandler vCardHandler_;
        private readonly IAutomationHandler automationHandler_;
        private readonly IAwayHandler awayHandler_;
        private readonly IMessageManager messageManager_;
        /// <summary>
        /// Static, so one lock is shared by every instance of every derived page; it is taken only
        /// around the resync in PageOpening.
        /// </summary>
        private static readonly object favoriteViewModelListBlock_ = new object();
        /// <summary>
        /// Makes Dispose run its unsubscribe only once.
        /// </summary>
        private bool isDisposed_;
        private IFavoriteViewModel selectedFavoriteViewModel_;

        protected FavoritesPageWorkItemViewModel(
            [Named("Ninject.Extensions.Logging.ILogger")] ILogger logger,
            [Named("Dispatcher pointing to MainWindow")] Dispatcher dispatcher,
            [Named("AppCommons")] AppCommons appCommons,
            [Named("ISessionContainer")] DomainLogic.Controller.ISessionContainer sessionContainer,
            [Named("IMessageManager")] IMessageManager messageManager,
            [Named("ContextMenuFactory")] IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher)
        {
            appCommons_ = appCommons;
            messageManager_ = messageManager;
            vCardHandler_ = sessionContainer.GetVCardHandler();
            automationHandler_ = sessionContainer.GetAutomationHandler();
            awayHandler_ = sessionContainer.GetAwayHandler();
            CallHandler = sessionContainer.GetCallHandler();
            ContextMenuFactory = contextMenuFactory;
            IsContextMenuEnabled = true;
            RowDoubleClickCommand = new SmartRelayCommand<IFavoriteViewModel>(ExecuteRowDoubleClickCommand);
            SliderValueChangedCommand = new SmartRelayCommand<IFavoriteViewModel>(ExecuteSliderValueChangedCommand);

            // Subscribed here and removed only by PageClosing with isShutDown true or by Dispose.
            CallHandler.VCardOperationExecuted += CallHandler__VCardOperationExecuted;
        }

        /// <summary>
        /// Bound to the view and changed only inside dispatcher callbacks.
        /// </summary>
        public ObservableCollection<IFavoriteViewModel> FavoriteViewModelList { get; } = new ObservableCollection<IFavoriteViewModel>();

        public ICommand SliderValueChangedCommand { get; }

        public override string DisplayName => nameof(FavoritesPageWorkItemViewModel);

        public IFavoriteViewModel SelectedFavoriteViewModel
        {
            get => selectedFavoriteViewModel_;
            set => SetProperty(ref selectedFavoriteViewModel_, value, null, SelectedFavoriteViewModelAfterUpdate);
        }

        protected IContextMenuFactory ContextMenuFactory { get; }

        protected ICallHandler CallHandler { get; }

        public override void PageOpening()
        {
            // InvokeAsync queues the resync onto the UI thread, so changes to the bound collection
            // happen there. Each type's current entries are taken from the list just before that
            // type is synced.
            _ = Dispatcher.InvokeAsync(() =>
            {
                lock (favoriteViewModelListBlock_)
                {
                    SynchronizeVCardFavorites(GetSpecifiedViewModels(FavoriteType.Call));
                    SynchronizeAutomationFavorites(GetSpecifiedViewModels(FavoriteType.Automation));
                    SynchronizeAwayFunctionFavorites(GetSpecifiedViewModels(FavoriteType.Away));
                }
            });
        }

        /// <inheritdoc />
        public override void PageClosing(bool isShutDown = false)
        {
            // An ordinary page switch keeps the event subscription, so it survives closing and
            // reopening the page; only shutdown drops it.
            if (!isShutDown)
            {
                return;
            }

            if (CallHandler != null)
            {
                CallHandler.VCardOperationExecuted -= CallHandler__VCardOperationExecuted;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// ToDictionary throws ArgumentException when two list entries of the same type share a
        /// key.
        /// </summary>
        protected Dictionary<string, IFavoriteViewModel> GetSpecifiedViewModels(FavoriteType specifiedType)
        {
            return FavoriteViewModelList.Where(x => x.FavoriteType == specifiedType).ToDictionary(x => x.Key, x => x);
        }

        /// <summary>
        /// Compares the two dictionaries by key only. Keys in the list but not in the handler are
        /// removed, handler keys not yet in the list are appended at the end, and keys present in
        /// both keep their existing view model instance. For example, current {A, B} against
        /// handler {B, C} removes A, adds C and leaves B untouched.
        /// </summary>
        protected void SynchronizeFavorites(
            Dictionary<string, IFavoriteViewModel> currentFavoritesDictionary,
            Dictionary<string, IFavoriteViewModel> handlerFavoritesDictionary)
        {
            var toRemoveFavorites = currentFavoritesDictionary.Keys.Except(handlerFavoritesDictionary.Keys).ToArray();
            var toAddFavorites = handlerFavoritesDictionary.Keys.Except(currentFavoritesDictionary.Keys).ToArray();

            Logger.Info("Synchronizing favorites: '{0}' added, '{1}' deleted", toAddFavorites.Length, toRemoveFavorites.Length);

            foreach (var toRemoveEntry in toRemoveFavorites)
            {
                if (currentFavoritesDictionary.ContainsKey(toRemoveEntry))
                {
                    var favoriteViewModel = currentFavoritesDictionary[toRemoveEntry];
                    Logger.Trace("Removing favorite '{0}'", favoriteViewModel);
                    _ = FavoriteViewModelList.Remove(favoriteViewModel);
                }
            }

            foreach (var toAddEntry in toAddFavorites)
            {
                if (handlerFavoritesDictionary.ContainsKey(toAddEntry))
                {
                    var favoriteViewModel = handlerFavoritesDictionary[toAddEntry];
                    Logger.Trace("Adding favorite '{0}'", favoriteViewModel);
                    FavoriteViewModelList.Add(favoriteViewModel);
                }
            }
        }

        /// <summary>
        /// A null favorite returns before the clear, so the previous actions remain. When the
        /// context menu is disabled, the actions are cleared and left empty.
        /// </summary>
        protected override void FillContextActions(IFavoriteViewModel favoriteViewModel)
        {
            if (favoriteViewModel == null)
            {
                return;
            }

            ContextActions.Clear();

            if (!IsContextMenuEnabled)
            {
                return;
            }

            var contextActionList = ContextMenuFactory.CreateContextMenu(favoriteViewModel);
            foreach (var item in contextActionList)
            {
                ContextActions.Add(item);
            }
        }

        /// <summary>
        /// For a call, the call is started only when CallHandler.CanCall accepts the entity type
        /// and number. For away and automation, Value is flipped unless the item is read-only or
        /// already transitioning. Any other favorite type does nothing.
        /// </summary>
        protected virtual void ChangeSliderValueExecution(IFavoriteViewModel favoriteViewModel)
        {
            switch (favoriteViewModel.FavoriteType)
            {
                case FavoriteType.Call:
                    if (favoriteViewModel is VCardViewModel vCardViewModel && CallHandler.CanCall(vCardViewModel.EntityType, vCardViewModel.CallNumber))
                    {
                        CallHandler.InitiateCall(vCardViewModel.CallNumber);
                    }

                    break;

                case FavoriteType.Away:
                    if (favoriteViewModel is AwayViewModel awayViewModel && !awayViewModel.IsReadOnly && !awayViewModel.IsTransitioning)
                    {
                        awayHandler_.SwitchAwayStatePoint(awayViewModel, !awayViewModel.Value);
                    }

                    break;

                case FavoriteType.Automation:
                    if (favoriteViewModel is AutomationViewModel automationViewModel && !automationViewModel.IsReadOnly && !automationViewModel.IsTransitioning)
                    {
                        automationHandler_.SwitchAutomationItem(automationViewModel, !automationViewModel.Value);
                    }

                    break;
            }
        }

        /// <summary>
        /// Sends a selection message only for call favorites that are VCardViewModel instances; a
        /// null selection sends nothing.
        /// </summary>
        protected virtual void SelectedFavoriteViewModelAfterUpdate(IFavoriteViewModel viewModel)
        {
            if (viewModel is not null && viewModel.FavoriteType == FavoriteType.Call)
            {
                if (viewModel is VCardViewModel vCardViewModel)
                {
                    messageManager_.Send(CommunicationSelectionChangedMessage.Create(this, SelectionType.Favorites, vCardViewModel));
                }
            }
        }

        private void SynchronizeVCardFavorites(Dictionary<string, IFavoriteViewModel> getSpecifiedViewModels)
        {
            // Handler items are cast to IFavoriteViewModel; duplicate keys among the handler's
            // favorites would make ToDictionary throw.
            var favoritesDictionary = vCardHandler_.VCards.Where(x => x.IsFavorite).ToDictionary(x => x.Key, x => (IFavoriteViewModel)x);
            SynchronizeFavorites(getSpecifiedViewModels, favoritesDictionary);
        }

        private void SynchronizeAutomationFavorites(Dictionary<string, IFavoriteViewModel> getSpecifiedViewModels)
        {
            var favoritesDictionary = automationHandler_.AutomationItemList.Where(x => x.IsFavorite).ToDictionary(x => x.Key, x => (IFavoriteViewModel)x);
            SynchronizeFavorites(getSpecifiedViewModels, favoritesDictionary);
        }

        private void SynchronizeAwayFunctionFavorites(Dictionary<string, IFavoriteViewModel> getSpecifiedViewModels)
        {
            var favoritesDictionary = awayHandler_.AwayStatePointList.Where(x => x.IsFavorite).ToDictionary(x => x.Key, x => (IFavoriteViewModel)x);
            SynchronizeFavorites(getSpecifiedViewModels, favoritesDictionary);
        }

        private void ExecuteRowDoubleClickCommand(IFavoriteViewModel favoriteViewModel)
        {
            // Double-click is ignored when the context menu is disabled or the app type is App;
            // the slider command has no such check.
            if (!IsContextMenuEnabled || appCommons_.AppType == AppType.App)
            {
                return;
            }

            ChangeSliderValueExecution(favoriteViewModel);
        }

        private void ExecuteSliderValueChangedCommand(IFavoriteViewModel favoriteViewModel)
        {
            ChangeSliderValueExecution(favoriteViewModel);
        }

        /// <summary>
        /// The handler may be raised off the UI thread, so the change is marshalled to the
        /// dispatcher. Only a selected call favorite is cleared, and clearing goes through the
        /// property setter.
        /// </summary>
        private void CallHandler__VCardOperationExecuted(object sender, EventArgs e)
        {
            _ = Dispatcher.InvokeAsync(() =>
            {
                if (SelectedFavoriteViewModel != null && SelectedFavoriteViewModel.FavoriteType == FavoriteType.Call)
                {
                    SelectedFavoriteViewModel = null;
                }
            });
        }

        /// <summary>
        /// With dispose false, only the flag is set and the event handler stays attached.
        /// </summary>
        private void Dispose(bool dispose)
        {
            if (isDisposed_)
            {
                return;
            }

            if (dispose)
            {
                CallHandler.VCardOperationExecuted -= CallHandler__VCardOperationExecuted;
            }

            isDisposed_ = true;
        }
    }
}
