/*
 * Carries the added, deleted and updated view models of one contact-list push to
 * ContactListUpdated subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.BusinessLogic.ContactHandling
{
    public class ContactListUpdatedEventArgs : EventArgs
    {

        /// <summary>
        /// Each sequence is copied into an array once, so later changes to the source collections
        /// do not affect the event. A null argument throws from ToArray.
        /// </summary>
        public ContactListUpdatedEventArgs(IEnumerable<ContactViewModel> addedContacts, IEnumerable<ContactViewModel> deletedContacts, IEnumerable<ContactViewModel> updatedContacts)
        {
            AddedContacts = addedContacts.ToArray();
            DeletedContacts = deletedContacts.ToArray();
            UpdatedContacts = updatedContacts.ToArray();
        }

        public IReadOnlyList<ContactViewModel> AddedContacts { get; }
        public IReadOnlyList<ContactViewModel> DeletedContacts { get; }

        public IReadOnlyList<ContactViewModel> UpdatedContacts { get; }

        /// <summary>
        /// Same as calling the constructor.
        /// </summary>
        public static ContactListUpdatedEventArgs Create(IEnumerable<ContactViewModel> addedContacts, IEnumerable<ContactViewModel> deletedContacts, IEnumerable<ContactViewModel> updatedContacts)
        {
            return new ContactListUpdatedEventArgs(addedContacts, deletedContacts, updatedContacts);
        }

    }
}
