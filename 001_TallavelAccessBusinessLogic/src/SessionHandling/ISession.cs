/*
 * Contract for one logged-on session: its id, whether it is the master or a CTI session, its
 * addresses, user name, password and user, and its SIP account, the only settable member. Convert
 * turns the session into a contact view model.
 */
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.BusinessLogic.SessionHandling
{
    public interface ISession
    {
        int Id { get; }

        bool IsMasterSession { get; }

        bool IsCtiSession { get; }

        string DisplayName { get; }

        string DndAddress { get; }

        string DoormaticAddress { get; }

        string PresenceAddress { get; }

        string RedirAddress { get; }

        string UserName { get; }

        string Password { get; }

        AccessUser AccessUser { get; }

        SipAccount SipAccount { get; set; }

        ContactViewModel Convert();
    }
}
