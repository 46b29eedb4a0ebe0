/*
 * Drives a forwarding page that lists redirections of internal, client and door contacts, keeping
 * the list, address subscriptions and selection in step with the redirection handler. Opening the
 * page first unsubscribes and clears the old list. It then refills the list from the handler's
 * current redirections and selects the entry whose entity matches this application's entity id.
 * Finally it hooks the list-updated event and asks the handler to load redirections. Later updates
 * and state changes are re-posted to the dispatcher before they touch the collections. Choosing a
 * redirection makes its resolved contact the call handler's selected contact.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.SystemFunctions.ViewModels;

namespace Tallavel.Access.Concierge.SystemFunctions.ViewModels
{
    public class SystemFunctionsForwardingViewModel : SystemFunctionsRedirectionViewModel
    {
        #region member

        /// <summary>
        /// Created once from the factory; receives the contact resolved for each non-null selected
        /// redirection.
        /// </summary>
        private readonly ICallHandler callHandler;

        /// <summary>
        /// Set when the page opens and cleared by the first list update after that, so only that
        /// update reselects the own entity's redirection.
        /// </summary>
        private bool pageOpenLoaded;

        #endregion

        #region properties

        public ObservableCollection<ContactViewModel> ContactList { get; } = new ObservableCollection<ContactViewModel>();

        public ObservableCollection<RedirectionViewModel> RedirectionList { get; } = new ObservableCollection<RedirectionViewModel>();

        #endregion

        #region ctor

        public SystemFunctionsForwardingViewModel(AppCommons appCommons, IBusinessHandlerFactory businessHandlerFactory)
            : base(appCommons, businessHandlerFactory)
        {
            if (businessHandlerFactory == null)
            {
                // The base constructor has already received the factory by this point; this check
                // guards the call handler creation below.
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }
            this.callHandler = businessHandlerFactory.CreateCallHandler();

            // Both commands are get-only, so they can be assigned only here, and they stay null.
            this.RowDoubleClickCommand = null;
            this.ContextActionsOpeningCommand = null;
        }

        #endregion

        #region public methods

        #region overrides of PageViewModelBase

        public override string DisplayName => "SystemFunctionsForwardingViewModel";

        #endregion

        #region commands

        public ICommand RowDoubleClickCommand { get; }

        public ICommand ContextActionsOpeningCommand { get; }

        #endregion

        #region overrides of ValidatedViewModelBase

        /// <inheritdoc />
        public override bool IsValid()
        {
            return true;
        }

        #endregion

        #region overrides of PageViewModelBase

        /// <inheritdoc />
        public override void PageWillBeOpened()
        {
            this.pageOpenLoaded = true;
            // IsBusy is true only while the base opening and the refill below run on this call.
            this.IsBusy = true;
            base.PageWillBeOpened();
            this.InitForwardingViewModel();
            this.IsBusy = false;
        }

        #endregion


        #endregion

        #region protected methods

        protected override void OnSelectedRedirectionChanged()
        {
            base.OnSelectedRedirectionChanged();
            // Base handling runs first; a null selection leaves the call handler's selected
            // contact as it was.
            if (this.SelectedRedirection == null)
            {
                return;
            }

            var contact = this.ContactHandler.ResolveContactViewModel(this.SelectedRedirection.SystemId, this.SelectedRedirection.Entity);
            this.callHandler.SelectedContact = contact;
            this.callHandler.CurrentSelectionType = SelectionType.Contact;
        }

        protected override void SubscriptionHandler_RedirectionStateChanged(object sender, SubscriptionChangedEventArgs<bool> e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // The call is re-queued on the dispatcher thread with the same arguments and this
            // invocation ends, so the code below runs only on that thread.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(
                                            (Action<object, SubscriptionChangedEventArgs<bool>>)
                                            SubscriptionHandler_RedirectionStateChanged, sender, e);
                return;
            }

            // A contact must match on both redirection address and system id; with no match, only
            // the base handling runs.
            var contact = ContactList.FirstOrDefault(cvm => cvm.RedirAddress == e.SubscriptionAddress && cvm.SystemId == e.SystemId);
            if (contact != null)
            {
                contact.IsRedirected = e.Value;
            }

            base.SubscriptionHandler_RedirectionStateChanged(sender, e);
        }

        #endregion

        #region private methods

        private void InitForwardingViewModel()
        {
            // Removing the whole current list first also unsubscribes its addresses, so a reopened
            // page does not stay subscribed to stale entries.
            this.UpdatePossibleRedirectionList(new List<RedirectionViewModel>(), this.RedirectionList.ToArray());
            this.RedirectionList.Clear();

            // Same contact type filter as the list-updated handler, so the initial fill and later
            // additions admit the same entries.
            var initialViewModels = this.RedirectionHandler.CurrentRedirections.Where(
                                                                                      rvm =>
                                                                                          rvm.ContactType.Equals(ContactType.Intern) ||
                                                                                          rvm.ContactType.Equals(ContactType.Client) ||
                                                                                          rvm.ContactType.Equals(ContactType.Door)).ToArray();
            this.UpdatePossibleRedirectionList(initialViewModels, new List<RedirectionViewModel>());

            this.SelectedRedirection = this.RedirectionList.FirstOrDefault(rvm => rvm.Entity == this.AppCommons.EntityId);

            // Subscribe to list updates
            this.RedirectionHandler.RedirectionListUpdated -= this.RedirectionHandler_RedirectionListUpdated;
            // Together with the removal just above, this keeps exactly one handler attached
            // however often the page is opened.
            this.RedirectionHandler.RedirectionListUpdated += this.RedirectionHandler_RedirectionListUpdated;
            this.RedirectionHandler.LoadRedirections();

            // Raises change notifications for these four properties so bindings reread them after
            // the refill.
            this.OnPropertyChanged(nameof(this.RedirectionTarget));
            this.OnPropertyChanged(nameof(DisplayName));
            this.OnPropertyChanged(nameof(this.IsActivated));
            this.OnPropertyChanged(nameof(this.CanChange));
        }

        private void CleanUpForwardingViewModel()
        {
            // Same marshalling as the event handlers: the work is re-posted to the dispatcher and
            // this call returns.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)CleanUpForwardingViewModel);
                return;
            }

            // Unregister Event
            this.RedirectionHandler.RedirectionListUpdated -= this.RedirectionHandler_RedirectionListUpdated;

            this.UpdatePossibleRedirectionList(new List<RedirectionViewModel>(), this.RedirectionList.ToArray());
            this.RedirectionList.Clear();
        }

        /// <summary>
        /// Adds first, then removes. Each side collects its view models' addresses and subscribes
        /// or unsubscribes them in one batch call, and an empty side makes no call. Example: two
        /// added and none removed gives one Subscribe with two addresses and no Unsubscribe.
        /// </summary>
        private void UpdatePossibleRedirectionList(
            IEnumerable<RedirectionViewModel> addedViewModels,
            IEnumerable<RedirectionViewModel> removedViewModels)
        {
            var addressesToSubscribe = new List<string>();
            foreach (var redirectionViewModel in addedViewModels)
            {
                this.RedirectionList.Add(redirectionViewModel);
                addressesToSubscribe.Add(redirectionViewModel.Address);
            }

            if (addressesToSubscribe.Any())
            {
                this.SubscriptionHandler.Subscribe(addressesToSubscribe);
            }

            var addressesToUnsubscribe = new List<string>();
            foreach (var redirectionViewModel in removedViewModels)
            {
                this.RedirectionList.Remove(redirectionViewModel);
                addressesToUnsubscribe.Add(redirectionViewModel.Address);
            }

            if (addressesToUnsubscribe.Any())
            {
                this.SubscriptionHandler.Unsubscribe(addressesToUnsubscribe);
            }
        }

        /// <summary>
        /// This method is called every time the the contact list presented in the forwarding page is updated
        /// </summary>
        /// <param name="sender">event publisher</param>
        /// <param name="e">event arguments defining the contact update</param>
        private void RedirectionHandler_RedirectionListUpdated(object sender, ListUpdatedEventArgs<RedirectionViewModel> e)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Re-posted so the collection changes below happen on the dispatcher thread.
                this.Dispatcher.BeginInvoke(new EventHandler<ListUpdatedEventArgs<RedirectionViewModel>>(RedirectionHandler_RedirectionListUpdated), sender, e);
                return;
            }

            // Only allow handset and telephone contacts in here
            var addedViewModels = e.AddedItems.Where(rvm =>
                                                           rvm.ContactType.Equals(ContactType.Intern) ||
                                                           rvm.ContactType.Equals(ContactType.Client) ||
                                                           rvm.ContactType.Equals(ContactType.Door)).ToArray();

            // Deleted items are removed and unsubscribed without the type filter. Removing one
            // that is not in the list leaves the list unchanged but still unsubscribes its
            // address.
            this.UpdatePossibleRedirectionList(addedViewModels, e.DeletedItems);

            // Select the current redirection contact on page open
            if (this.pageOpenLoaded)
            {
                // Cleared before selecting, so later updates keep whatever selection has been made
                // since.
                this.pageOpenLoaded = false;
                this.SelectedRedirection = this.RedirectionList.FirstOrDefault(rvm => rvm.Entity == this.AppCommons.EntityId);
            }
        }

        #endregion
    }
}
