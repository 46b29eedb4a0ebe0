/*
 * Registers entity types with Ninject, giving each request a new wrapper while all consumers share
 * one audio settings object, and generating the entity factory interface.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;

namespace Tallavel.Access.SipPlugin.Entities
{
    /// <summary>
    /// Dependency Injector for Entities
    /// </summary>
    public class EntitiesCoreModule : NinjectModule
    {
        // main load function
        public override void Load()
        {
            this.Bind<PortSipWrapper>().ToSelf();
            // Singleton scope means the constructor's device selection runs only once per kernel.
            this.Bind<PortSipAudioConfig>().ToSelf().InSingletonScope();

            this.Bind<IEntityFactory>().ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
