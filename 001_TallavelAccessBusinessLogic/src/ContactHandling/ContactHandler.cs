/*
 * Keeps an in-memory contact list keyed by master key, mirrors it from contact lists pushed by the
 * server, and keeps state-point subscriptions in step with it. AddContact, RemoveContact and
 * UpdateContact do not change the local list. They map the view model to a ContactDto and send it
 * to the record service. The dictionary changes only when the table subscription service raises
 * ContactListUpdated. The handler then works out additions, deletions and updates for one system,
 * applies them, raises this class's own event, and finally unsubscribes and subscribes addresses.
 * Presence, redirection and DND state-point events find a contact by the master form of the point
 * key and set its property on the dispatcher thread. ManageSubscriptions diffs the requested flags
 * against CurrentSubscriptions to subscribe or unsubscribe the addresses of every non-external
 * contact.
 */
using AutoMapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using DataPlugin = Tallavel.Access.DataPlugin;
using DataPluginEntitiesRecord = Tallavel.Access.DataPlugin.Entities.Record;
using FavoriteHandling = Tallavel.Access.BusinessLogic.FavoriteHandling;
using SessionHandling = Tallavel.Access.BusinessLogic.SessionHandling;
using SubscriptionHandling = Tallavel.Access.BusinessLogic.SubscriptionHandling;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    internal class ContactHandler : IContactHandler
    {
        private static readonly Logging.ILog logger = Logging.LogProvider.GetCurrentClassLogger();
        /// <summary>
        /// Keyed by CreateMasterKey(contact.Key), so "key", "key/01" and "key/master" all share the
        /// entry "key". Writes happen under contactListLock, while the state-point handlers read it
        /// without that lock.
        /// </summary>
        private readonly ConcurrentDictionary<string, ContactViewModel> currentContacts = new ConcurrentDictionary<string, ContactViewModel>();
        /// <summary>
        /// Captured once at construction, so an instance can only be built while
        /// Application.Current is set. State-point changes are marshalled through it to the UI
        /// thread.
        /// </summary>
        private readonly Dispatcher dispatcher = Application.Current.Dispatcher;
        private readonly IMapper mapper;
        /// <summary>
        /// Static, so list updates are serialised across every ContactHandler instance, not just
        /// this one.
        /// </summary>
        private readonly static object contactListLock = new object();
        private readonly FavoriteHandling.IFavoriteHandler favoriteHandler;
        private readonly DataPlugin.Services.RecordService.IRecordsService recordService;
        private readonly SessionHandling.ISessionHandler sessionHandler;
        private readonly SubscriptionHandling.ISubscriptionHandler subscriptionHandler;

        /// <summary>
        /// Wires this instance to the state-point and contact-list events of the data services.
        /// From then on, server pushes drive the contact dictionary.
        /// </summary>
        public ContactHandler(IBusinessHandlerFactory businessHandlerFactory, DataPlugin.IDataServiceFactory dataServiceFactory, IMapper mapper)
        {
            logger.Debug("Creating IContactHandler instance.");
            this.mapper = mapper;
            subscriptionHandler = businessHandlerFactory.CreateSubscriptionHandler();
            favoriteHandler = businessHandlerFactory.CreateFavoriteHandler();
            sessionHandler = businessHandlerFactory.CreateSessionHandler();
            recordService = dataServiceFactory.CreateRecordsService();
            var subscriptionService = dataServiceFactory.CreateSubscriptionService();
            subscriptionService.DndStatePointChanged += SubscriptionService_DndStatePointChanged;
            subscriptionService.PresenceStatePointChanged += SubscriptionService_PresenceStatePointChanged;
            subscriptionService.RedirectionStatePointChanged += SubscriptionService_RedirectionStatePointChanged;

            var tableSubscriptionService = dataServiceFactory.CreateTableSubscriptionService();
            tableSubscriptionService.ContactListUpdated += TableSubscriptionService_ContactListUpdated;
        }

        public event EventHandler<ContactListUpdatedEventArgs> ContactListUpdated;

        /// <summary>
        /// Returns a new list on each read: a snapshot that does not follow later additions or
        /// removals.
        /// </summary>
        public IReadOnlyList<ContactViewModel> CurrentContacts => currentContacts.Values.ToList();

        public ContactViewModel SelectedContact { get; set; }

        public ContactSubscriptions CurrentSubscriptions { get; private set; }

        /// <summary>
        /// False when there is no master session, no AccessUser, or AllowAddressBookEdit is false.
        /// </summary>
        public bool IsEditingAllowed => sessionHandler.MasterSession?.AccessUser is { AllowAddressBookEdit: true };

        public void Init()
        {
            // Only empties the dictionary; CurrentSubscriptions and any server-side subscriptions
            // are left as they are.
            currentContacts.Clear();
        }

        /// <summary>
        /// Linear scan over all contacts. The system id must match exactly, while the entity id is
        /// compared ignoring case. A null or empty entityId returns null without scanning.
        /// </summary>
        public ContactViewModel ResolveContactViewModel(int systemId, string entityId)
        {
            if (string.IsNullOrEmpty(entityId))
            {
                return null;
            }

            return currentContacts.Values.FirstOrDefault(cvm =>
                cvm.SystemId.Equals(systemId) && cvm.EntityId.Equals(entityId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Both helpers compare the new flags against the old CurrentSubscriptions, so it must be
        /// assigned last. For example, old Presence and new Presence|DoNotDisturb subscribes every
        /// DND address and passes an empty list to Unsubscribe.
        /// </summary>
        public void ManageSubscriptions(ContactSubscriptions subscriptions)
        {
            AddSubscriptions(subscriptions);

            RemoveSubscriptions(subscriptions);

            CurrentSubscriptions = subscriptions;
        }

        public void ClearContactList()
        {
            currentContacts.Clear();
        }

        /// <summary>
        /// The duplicate check uses the master key, so "abc/01" is rejected when "abc" is already
        /// listed. A new contact only appears locally once the server pushes the updated list.
        /// </summary>
        public void AddContact(ContactViewModel contact)
        {
            if (currentContacts.ContainsKey(CreateMasterKey(contact.Key)))
            {
                logger.Warn("ContactList already contains contact with Key '{0}'", contact.Key);
                return;
            }

            logger.Info("Adding contact '{0}/{1}' on server '{2}'", contact.DisplayName, contact.CallNumber, contact.SystemId);

            var contactDto = mapper.Map<ContactViewModel, DataPluginEntitiesRecord.ContactDto>(contact);
            // Comment is set explicitly after mapping, so the DTO carries the view model's comment
            // whatever the mapping configuration does with it.
            contactDto.Comment = contact.Comment;
            // New contacts are always sent with Unknown status, regardless of the mapped value.
            contactDto.Status = DataPluginEntitiesRecord.ServerContactStatus.Unknown;
            recordService.AddContact(contactDto);
        }

        public void RemoveContact(ContactViewModel contact)
        {
            // Only contacts already in the local list are sent for deletion. The local entry goes
            // away when the next pushed list no longer contains it.
            if (!currentContacts.ContainsKey(CreateMasterKey(contact.Key)))
            {
                logger.Warn("ContactList does not contain contact with Key '{0}', unable to remove it.", contact.Key);
                return;
            }

            logger.Info("Removing contact '{0}' '[{1}/{2}]'", contact.Key, contact.DisplayName, contact.CallNumber);

            var contactDto = mapper.Map<ContactViewModel, DataPluginEntitiesRecord.ContactDto>(contact);
            recordService.DeleteContact(contactDto);
        }

        public void UpdateContact(ContactViewModel contact)
        {
            // An unknown contact is treated as new and routed to AddContact instead of being
            // modified.
            if (!currentContacts.ContainsKey(CreateMasterKey(contact.Key)))
            {
                logger.Warn("ContactList does not contain contact with Key '{0}', calling AddContact", contact.Key);
                AddContact(contact);
                return;
            }

            logger.Info("Updating contact '{0}/{1}' on server '{2}'", contact.DisplayName, contact.CallNumber, contact.SystemId);

            var contactDto = mapper.Map<ContactViewModel, DataPluginEntitiesRecord.ContactDto>(contact);
            contactDto.Comment = contact.Comment;
            // Only Visitor contacts have their status reset to Unknown on modify; other types keep
            // the mapped status.
            if (contactDto.ContactType == DataPluginEntitiesRecord.ServerContactType.Visitor)
            {
                contactDto.Status = DataPluginEntitiesRecord.ServerContactStatus.Unknown;
            }
            recordService.ModifyContact(contactDto);
        }

        /// <summary>
        ///     Raises the ContactListUpdated event
        /// </summary>
        /// <param name="eventArgs">The EventArgs to be passed to the attached eventhandler functions</param>
        protected virtual void OnContactListUpdated(ContactListUpdatedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler detached between the null check and the
            // call cannot cause a null dereference.
            var handler = ContactListUpdated;
            logger.Trace("Invoking {0} event", nameof(ContactListUpdated));

            handler?.Invoke(this, eventArgs);
        }

        /// <summary>
        ///     Returns the master account key, hiding any slave keys
        ///     "key/01" --> "key"
        ///     "key/master" --> "key"
        ///     "key" --> "key"
        /// </summary>
        /// <param name="key">The key to be checked</param>
        /// <returns>The resulting master key</returns>
        private static string CreateMasterKey(string key)
        {
            // Only the last '/' segment is cut: "a/b/c" gives "a/b". A key without '/' is returned
            // unchanged, and a null key throws here.
            if (key.Contains('/'))
            {
                return key.Remove(key.LastIndexOf('/'));
            }

            return key;
        }

        /// <summary>
        /// Diffs the pushed list against the contacts of e.SystemId only, leaving other systems'
        /// contacts untouched. The whole diff runs under the static lock, so concurrent pushes
        /// apply one after another.
        /// </summary>
        private void TableSubscriptionService_ContactListUpdated(object sender, DataPlugin.Entities.GenericListEventArgs<DataPluginEntitiesRecord.ContactDto> e)
        {
            lock (contactListLock)
            {
                logger.Info("'{0}' contacts received from AccessUser '{1}'", e.Content.Length, e.SystemId);
                var oldUserContacts = currentContacts.Values.Where(cnt => cnt.SystemId.Equals(e.SystemId)).ToArray();

                // Additions are DTOs whose key matches no existing contact of this system,
                // ignoring case. They are mapped to new view models.
                var additions = mapper.Map<DataPluginEntitiesRecord.ContactDto[], ContactViewModel[]>(e.Content.Where(c => !oldUserContacts.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray());

                // Existing contacts whose key is absent from the push; an empty push therefore
                // deletes every contact of this system.
                var deletions = oldUserContacts.Where(c => !e.Content.Any(d => d.Key.Equals(c.Key, StringComparison.OrdinalIgnoreCase))).ToArray();

                // A contact counts as updated if its key is still present and any of display name,
                // call number, type, status or comment differs. Text fields ignore case, so a
                // case-only rename is not an update.
                var updates = oldUserContacts.Where(c =>
                            e.Content.Any(d => c.Key.Equals(d.Key, StringComparison.OrdinalIgnoreCase) &&
                           (
                           !c.DisplayName.Equals(d.DisplayName, StringComparison.OrdinalIgnoreCase) ||
                           !c.CallNumber.Equals(d.CallNumber, StringComparison.OrdinalIgnoreCase) ||
                           !c.ContactType.Equals(mapper.Map<DataPluginEntitiesRecord.ServerContactType, ContactType>(d.ContactType)) ||
                           !c.Status.Equals(mapper.Map<DataPluginEntitiesRecord.ServerContactStatus, ContactStatus>(d.Status)) ||
                           !c.Comment.Equals(d.Comment, StringComparison.OrdinalIgnoreCase)))).ToArray();

                // May be null if no access session has this system id; then no contact gets
                // IsUser.
                var userSession = sessionHandler.AccessSessions.FirstOrDefault(s => s.Id.Equals(e.SystemId));
                var toSubscribe = new List<string>();

                foreach (ContactViewModel cnt in additions)
                {
                    logger.Trace("Adding contact '{0}' to dictionary.", cnt.Key);
                    // The contact whose call number equals the master user's own number is
                    // skipped. It is neither stored nor subscribed, yet it still appears in the
                    // event's AddedContacts.
                    if (!sessionHandler.MasterSession.AccessUser.CallNumber.Equals(cnt.CallNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        cnt.GenerateAddresses();
                        cnt.IsFavorite = favoriteHandler.IsFavorite(cnt.Key);

                        if (userSession != null)
                        {
                            if (!string.IsNullOrEmpty(userSession.PresenceAddress))
                            {
                                // IsUser marks the contact whose presence address equals the
                                // session's, compared ignoring case.
                                if (userSession.PresenceAddress.Equals(cnt.PresenceAddress, StringComparison.OrdinalIgnoreCase))
                                {
                                    cnt.IsUser = true;
                                }
                            }
                        }

                        // TryAdd keeps only the first contact per master key. If "key/01" and
                        // "key/02" both arrive, only the first is stored, though both are reported
                        // as added.
                        currentContacts.TryAdd(CreateMasterKey(cnt.Key), cnt);

                        // Extern contacts are shown as Idle and get no state-point subscriptions,
                        // so nothing will change their status later.
                        if (cnt.ContactType == ContactType.Extern)
                        {
                            cnt.Status = ContactStatus.Idle;
                        }

                        if (cnt.ContactType != ContactType.Extern)
                        {
                            // Which addresses are subscribed follows the flags last set through
                            // ManageSubscriptions.
                            if (CurrentSubscriptions.HasFlag(ContactSubscriptions.Presence))
                            {
                                toSubscribe.Add(cnt.PresenceAddress);
                            }

                            if (CurrentSubscriptions.HasFlag(ContactSubscriptions.Redirection))
                            {
                                toSubscribe.Add(cnt.RedirAddress);
                            }

                            if (CurrentSubscriptions.HasFlag(ContactSubscriptions.DoNotDisturb))
                            {
                                toSubscribe.Add(cnt.DndAddress);
                            }
                        }
                    }
                }

                var toUnsubscribe = new List<string>();

                foreach (ContactViewModel deleteContact in deletions)
                {
                    // A failed removal is only logged; the contact is still reported as deleted
                    // and its addresses still unsubscribed.
                    if (!currentContacts.TryRemove(CreateMasterKey(deleteContact.Key), out _))
                    {
                        logger.Debug("Unable to remove ContactViewModel '{0}_{1}' from the dictionary", deleteContact.SystemId, deleteContact.Uid);
                    }

                    // Mirrors the subscribe step, using the same CurrentSubscriptions flags, so
                    // exactly the addresses subscribed for an added non-external contact are
                    // released.
                    if (deleteContact.ContactType != ContactType.Extern)
                    {
                        if (CurrentSubscriptions.HasFlag(ContactSubscriptions.Presence))
                        {
                            toUnsubscribe.Add(deleteContact.PresenceAddress);
                        }

                        if (CurrentSubscriptions.HasFlag(ContactSubscriptions.Redirection))
                        {
                            toUnsubscribe.Add(deleteContact.RedirAddress);
                        }

                        if (CurrentSubscriptions.HasFlag(ContactSubscriptions.DoNotDisturb))
                        {
                            toUnsubscribe.Add(deleteContact.DndAddress);
                        }
                    }
                }

                foreach (ContactViewModel updateContact in updates)
                {
                    // Looks up the pushed DTO by key ignoring case. Only display name, comment,
                    // call number and, for non-Extern contacts, status are copied over.
                    DataPluginEntitiesRecord.ContactDto cnt = e.Content.FirstOrDefault(x => x.Key.Equals(updateContact.Key, StringComparison.OrdinalIgnoreCase));

                    if (cnt != null)
                    {
                        updateContact.DisplayName = cnt.DisplayName;
                        updateContact.Comment = cnt.Comment;
                        updateContact.CallNumber = cnt.CallNumber;

                        if (updateContact.ContactType != ContactType.Extern)
                        {
                            updateContact.Status = mapper.Map<DataPluginEntitiesRecord.ServerContactStatus, ContactStatus>(cnt.Status);
                        }

                        currentContacts.TryUpdate(updateContact.Key, updateContact, updateContact);
                    }
                }

                // Raised inside the lock and on the thread that delivered the push; this method
                // does no dispatcher marshalling.
                var eventArgs = ContactListUpdatedEventArgs.Create(additions, deletions, updates);
                OnContactListUpdated(eventArgs);

                // Unsubscribing runs before subscribing, and each call is skipped when its list is
                // empty.
                if (toUnsubscribe.Any())
                {
                    subscriptionHandler.Unsubscribe(toUnsubscribe);
                }

                if (toSubscribe.Any())
                {
                    subscriptionHandler.Subscribe(toSubscribe);
                }
            }
        }

        /// <summary>
        /// Unknown point keys are ignored, and an unchanged status returns early without touching
        /// the dispatcher.
        /// </summary>
        private void SubscriptionService_PresenceStatePointChanged(object sender, DataPlugin.Entities.EventArgs<DataPlugin.Entities.StatePoint.StatePointDto<DataPluginEntitiesRecord.ServerContactStatus>> e)
        {
            if (!GetContactViewModelForAddress(e.Content.Key, out ContactViewModel cvm))
            {
                return;
            }

            var status = this.mapper.Map<DataPluginEntitiesRecord.ServerContactStatus, ContactStatus>(e.Content.Value);
            if (cvm.Status == status)
            {
                return;
            }

            // On the UI thread the status is set at once. Otherwise BeginInvoke queues the set and
            // this handler returns before it runs.
            if (dispatcher.CheckAccess())
            {
                cvm.Status = status;
            }
            else
            {
                var dispatcherOperation = dispatcher.BeginInvoke(new Action(() =>
                {
                    cvm.Status = status;
                }));
            }
        }

        private void SubscriptionService_RedirectionStatePointChanged(object sender, DataPlugin.Entities.EventArgs<DataPlugin.Entities.StatePoint.StatePointDto<string>> e)
        {
            if (!GetContactViewModelForAddress(e.Content.Key, out ContactViewModel cvm))
            {
                return;
            }

            // Any non-empty redirection target means redirected; null or an empty string means not
            // redirected.
            var isRedirected = !string.IsNullOrEmpty(e.Content.Value);
            if (cvm.IsRedirected == isRedirected)
            {
                return;
            }

            if (dispatcher.CheckAccess())
            {
                cvm.IsRedirected = isRedirected;
            }
            else
            {
                var dispatcherOperation = dispatcher.BeginInvoke(new Action(() =>
                {
                    cvm.IsRedirected = isRedirected;
                }));
            }
        }

        private void SubscriptionService_DndStatePointChanged(object sender, DataPlugin.Entities.EventArgs<DataPlugin.Entities.StatePoint.StatePointDto<bool>> e)
        {
            if (!GetContactViewModelForAddress(e.Content.Key, out ContactViewModel cvm))
            {
                return;
            }

            // The bool point value is applied directly. An equal value returns early, and
            // otherwise it is set on the UI thread as in the presence handler.
            if (cvm.IsDndActive == e.Content.Value)
            {
                return;
            }

            if (dispatcher.CheckAccess())
            {
                cvm.IsDndActive = e.Content.Value;
            }
            else
            {
                var dispatcherOperation = dispatcher.BeginInvoke(new Action(() =>
                {
                    cvm.IsDndActive = e.Content.Value;
                }));
            }
        }

        /// <summary>
        /// Strips the last '/' segment from the point key so that "key/01" resolves to the contact
        /// stored under "key". Returns false with a null out value when no such contact exists.
        /// </summary>
        private bool GetContactViewModelForAddress(string key, out ContactViewModel contactViewModel)
        {
            var dictionaryKey = CreateMasterKey(key);
            if (!currentContacts.ContainsKey(dictionaryKey))
            {
                contactViewModel = null;
                return false;
            }

            contactViewModel = currentContacts[dictionaryKey];

            return true;
        }

        /// <summary>
        /// Unsubscribes a category only when it is on in CurrentSubscriptions and off in the new
        /// flags, covering all non-Extern contacts. Unsubscribe is called even when the list is
        /// empty.
        /// </summary>
        private void RemoveSubscriptions(ContactSubscriptions subscriptions)
        {
            var toUnsubscribe = new List<string>();

            if (!subscriptions.HasFlag(ContactSubscriptions.Presence) && CurrentSubscriptions.HasFlag(ContactSubscriptions.Presence))
            {
                toUnsubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.PresenceAddress));
            }

            if (!subscriptions.HasFlag(ContactSubscriptions.Redirection) && CurrentSubscriptions.HasFlag(ContactSubscriptions.Redirection))
            {
                toUnsubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.RedirAddress));
            }

            if (!subscriptions.HasFlag(ContactSubscriptions.DoNotDisturb) && CurrentSubscriptions.HasFlag(ContactSubscriptions.DoNotDisturb))
            {
                toUnsubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.DndAddress));
            }

            subscriptionHandler.Unsubscribe(toUnsubscribe);
        }

        /// <summary>
        /// Subscribes a category only when it is newly turned on. For example, current Presence and
        /// new Presence|Redirection adds just the redirection addresses of every non-Extern
        /// contact.
        /// </summary>
        private void AddSubscriptions(ContactSubscriptions subscriptionses)
        {
            var toSubscribe = new List<string>();

            if (subscriptionses.HasFlag(ContactSubscriptions.Presence) && !CurrentSubscriptions.HasFlag(ContactSubscriptions.Presence))
            {
                toSubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.PresenceAddress));
            }

            if (subscriptionses.HasFlag(ContactSubscriptions.Redirection) && !CurrentSubscriptions.HasFlag(ContactSubscriptions.Redirection))
            {
                toSubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.RedirAddress));
            }

            if (subscriptionses.HasFlag(ContactSubscriptions.DoNotDisturb) && !CurrentSubscriptions.HasFlag(ContactSubscriptions.DoNotDisturb))
            {
                toSubscribe.AddRange(currentContacts.Values.Where(cvm => !(cvm.ContactType == ContactType.Extern))
                    .Select(cvm => cvm.DndAddress));
            }

            subscriptionHandler.Subscribe(toSubscribe);
        }
    }
}
