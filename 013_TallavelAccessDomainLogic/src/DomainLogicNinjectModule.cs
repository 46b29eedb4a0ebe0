/*
 * Loads four child Ninject modules into the kernel this module is loaded into. Each child is
 * loaded only if the kernel reports no module registered under that child's type name.
 */
using Ninject;
using Ninject.Modules;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Services;

namespace Tallavel.Access.DomainLogic
{
	public class DomainLogicNinjectModule : NinjectModule
	{
		public override void Load()
		{
			// Kernel is null until the module is loaded into a kernel. Without one there is
			// nothing to load the child modules into.
			if (Kernel == null)
			{
				return;
			}

			if (!Kernel.HasModule(nameof(BusinessLogicControllerInjectModule)))
			{
				Kernel.Load<BusinessLogicControllerInjectModule>();
			}

			if (!Kernel.HasModule(nameof(DomainLogicHandlerNinjectModule)))
			{
				Kernel.Load<DomainLogicHandlerNinjectModule>();
			}

			if (!Kernel.HasModule(nameof(MessagingServiceCollectionExtension)))
			{
				Kernel.Load<MessagingServiceCollectionExtension>();
			}

			if (!Kernel.HasModule(nameof(BusinessLogicServicesNinjectModule)))
			{
				Kernel.Load<BusinessLogicServicesNinjectModule>();
			}
		}
	}
}
