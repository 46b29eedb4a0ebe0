/*
 * Binds IMessageManager to one MessageManager, so all handlers share the same subscription list.
 */
using Ninject.Modules;

namespace Tallavel.Access.DomainLogic.Miscellaneous.Messaging;

internal class MessagingServiceCollectionExtension : NinjectModule
{
    public override void Load()
    {
        Bind<IMessageManager>().To<MessageManager>().InSingletonScope();
    }
}
