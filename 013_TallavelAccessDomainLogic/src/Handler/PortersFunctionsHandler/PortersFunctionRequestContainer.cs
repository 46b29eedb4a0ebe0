/*
 * Wraps one PortersFunctionRequestType in an immutable object. The constructor is private, so
 * instances come only from Create, and RequestType cannot change once set.
 */
namespace Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler
{
    internal class PortersFunctionRequestContainer
    {
        private PortersFunctionRequestContainer(PortersFunctionRequestType requestType)
        {
            RequestType = requestType;
        }

        public PortersFunctionRequestType RequestType { get; }

        public static PortersFunctionRequestContainer Create(PortersFunctionRequestType requestType)
        {
            return new PortersFunctionRequestContainer(requestType);
        }
    }
}
