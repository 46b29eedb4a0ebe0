/*
 * Wraps an AccessUser as a session. Identity, addresses and credentials are read through to the
 * wrapped user on every access. IsMasterSession is fixed when the session is constructed, and
 * SipAccount is the only settable state. Convert builds a ContactViewModel from the same user.
 */
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    public class Session : ISession
    {
        public Session(AccessUser accessUser, bool isPrimarySession = false)
        {
            this.AccessUser = accessUser;
            this.IsMasterSession = isPrimarySession;
        }

        public int Id => AccessUser.Id;

        public bool IsMasterSession { get; }

        public bool IsCtiSession => this.AccessUser.IsCtiViewer;

        public string DisplayName => this.AccessUser.DisplayName;

        public string DndAddress => this.AccessUser.DndAddress;

        public string DoormaticAddress => this.AccessUser.DoormaticAddress;

        public string PresenceAddress => this.AccessUser.PresenceAddress;

        public string RedirAddress => this.AccessUser.RedirAddress;

        public string UserName => this.AccessUser.UserName;

        public string Password => this.AccessUser.Password;

        public AccessUser AccessUser { get; }

        public SipAccount SipAccount { get; set; }

        public ContactViewModel Convert()
        {
            var contact = new ContactViewModel
                          {
                              SystemId = Id,
                              CallNumber = AccessUser.CallNumber,
                              DisplayName = AccessUser.DisplayName,
                              RedirAddress = AccessUser.RedirAddress,
                              DndAddress = AccessUser.DndAddress,
                              Uid = AccessUser.PresenceAddress,
                          };

            // Concierge accounts become Concierge contacts and all others Normal.
            // GenerateAddresses runs only after CallNumber, the addresses and Uid are set, and Uid
            // comes from PresenceAddress.
            contact.ContactType = AccessUser.IsConciergeAccount ? ContactType.Concierge : ContactType.Normal;
            contact.GenerateAddresses();

            return contact;
        }

        public override string ToString()
        {
            // The bracketed server suffix is added only when AccessUser is set.
            return (this.AccessUser != null) ? $"{this.DisplayName} [{this.AccessUser.Server}]" : this.DisplayName;
        }
    }
}
