/*
 * Registration outcome for one account, posted through the aggregator and handled by
 * RegistrationService.HandleMessage.
 */
namespace Tallavel.Access.SipPlugin.Services.RegistrationService
{
    public class RegistrationServiceMessage
    {
        public int SipAccountId { get; set; }

        public bool IsConneced { get; set; }

        public int StatusCode { get; set; }

        public string StatusText { get; set; }
    }
}
