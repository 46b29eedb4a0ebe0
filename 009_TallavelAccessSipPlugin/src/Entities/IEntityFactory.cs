using Tallavel.Access.SipPlugin.Services;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// Implemented by Ninject (EntitiesCoreModule): the arguments reach the wrapper's constructor by
    /// their type.
    /// </summary>
    internal interface IEntityFactory
    {
        PortSipWrapper CreatePortSipWrapper(SipAccount sipAccount, PortSipContainer container);
    }
}
