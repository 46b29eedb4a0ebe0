/*
 * Kinds of remote party; Intern is value 0 and so the default.
 */
namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
    public enum RemoteType
    {
        Intern,
        Entrance,
        Asc,
        Asht,
        Extern,
        Group,
        Storey,
        MailboxUser,
        Telephone
    }
}
