/*
 * Contract for the contact list. CurrentContacts is a read-only view changed through the add,
 * remove, update and clear methods. ManageSubscriptions takes a combination of
 * ContactSubscriptions flags, and CurrentSubscriptions reports the set currently in use.
 */
using System.Collections.Generic;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    public interface IContactHandler
    {
        event System.EventHandler<ContactListUpdatedEventArgs> ContactListUpdated;

        IReadOnlyList<ContactViewModel> CurrentContacts { get; }

        ContactViewModel SelectedContact { get; set; }

        bool IsEditingAllowed { get; }

        ContactSubscriptions CurrentSubscriptions { get; }

        void ManageSubscriptions(ContactSubscriptions subscriptions);

        void ClearContactList();

        void AddContact(ContactViewModel contact);

        void RemoveContact(ContactViewModel contact);

        void UpdateContact(ContactViewModel contact);

        void Init();

        ContactViewModel ResolveContactViewModel(int systemId, string entityId);
    }
}
