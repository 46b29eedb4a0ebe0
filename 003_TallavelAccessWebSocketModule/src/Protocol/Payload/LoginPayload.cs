/*
 * Carries a login request: session identifier, account name and password, all plain strings
 * without defaults.
 */
namespace Tallavel.Access.WebSocketModule.Protocol.Payload
{
    internal class LoginPayload
    {
        public string SessionId
        {
            get;
            set;
        }

        public string Account
        {
            get;
            set;
        }
        public string Password
        {
            get;
            set;
        }
    }
}
