/*
 * Registers the plugin's core dependency bindings. The subscriber store has no scope, so each
 * resolution creates a new one, while the message aggregator and the SIP service provider are
 * shared singletons.
 */
using Ninject.Modules;
using JetBrains.Annotations;

using Tallavel.Access.SipPlugin.EventAggregator;

namespace Tallavel.Access.SipPlugin
{
   [UsedImplicitly]
   public class NinjectCoreModule : NinjectModule
   {
      #region Methods

      public override void Load()
      {
         this.Bind<ISubscriberStore>().To<SubscriberStore>();
         this.Bind<IMessageAggregator>().To<MessageAggregator>().InSingletonScope();

         this.Bind<ISipServiceProvider>().To<SipServiceProvider>().InSingletonScope();
      }

      #endregion
   }
}
