/*
 * Mutable holder for log-on credentials and a server address. Clear empties both strings, nulls
 * the server and resets UseTls to its initial true.
 */
using System.Net;

namespace Tallavel.Access.DomainLogic.Handler.SessionHandler
{
    internal class LogOnDataContainer
    {
        public string AuthId { get; set; }
        public string Password { get; set; }
        public IPAddress Server { get; set; }
        public bool UseTls { get; set; } = true;

        public void Clear()
        {
            AuthId = string.Empty;
            Password = string.Empty;
            Server = null;
            UseTls = true;
        }
    }
}
