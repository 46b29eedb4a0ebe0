/*
 * Event data for ResolveEditContactEvent, carrying one ContactViewModel, fixed at construction and
 * read-only as Participant.
 */
using System;
using Tallavel.Access.BusinessLogic.ContactHandling;

namespace Tallavel.Access.Commons.Other
{
    public class ResolveEditContactEventArgs : EventArgs
    {
        public ResolveEditContactEventArgs(ContactViewModel participant)
        {
			this.Participant = participant;
        }

        public ContactViewModel Participant { get; }
    }
}
