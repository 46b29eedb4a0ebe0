/*
 * Registers the business-logic types with the Ninject kernel that loads this module. Most handlers
 * and TimeoutService are bound in singleton scope, so every consumer shares one instance and its
 * state. AudioPlayer, ISession and three of the repository services have no scope and are created
 * anew on each resolution. IBusinessHandlerFactory and IBusinessLogicFactory get generated factory
 * implementations that resolve from the same kernel. Once the bindings are made, the kernel is
 * stored in KernelProvider so that code outside constructor injection can resolve from it.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.FileHandling;
using Tallavel.Access.BusinessLogic.HeadsetHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.BusinessLogic.MessagingHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.Services.Implementations;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.BusinessLogic.UpdateHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;

namespace Tallavel.Access.BusinessLogic
{
    public class AccessBusinessLogicCoreModule : NinjectModule
    {
        public override void Load()
        {
#pragma warning disable CS8603 // Mögliche Nullverweisrückgabe.

            // ToFactory has the factory extension generate a proxy for the interface. Each of its
            // methods resolves the requested type from this kernel, so the objects it returns
            // follow the scopes bound here.
            Bind<IBusinessHandlerFactory>().ToFactory();

            Bind<AudioPlayer>().ToSelf();

            // A single AppCommons is shared, so settings written to it, such as ApplicationType,
            // are seen by every type that receives it.
            Bind<AppCommons>().ToSelf().InSingletonScope();

            Bind<ITimeoutService>().To<TimeoutService>().InSingletonScope();
            Bind<IUpdateHandler>().To<UpdateHandler>().InSingletonScope();
            Bind<IContactHandler>().To<ContactHandler>().InSingletonScope();
            Bind<IFavoriteHandler>().To<FavoriteHandler>().InSingletonScope();
            Bind<ISubscriptionHandler>().To<SubscriptionHandler>().InSingletonScope();
            Bind<IMessagingHandler>().To<MessagingHandler>().InSingletonScope();
            Bind<ISettingsHandler>().To<SettingsHandler>().InSingletonScope();
            // ISession has no scope, so each request yields a new Session, whereas SessionHandler
            // stays a singleton.
            Bind<ISession>().To<Session>();
            Bind<ISessionHandler>().To<SessionHandler>().InSingletonScope();
            Bind<ICallHandler>().To<CallHandler>().InSingletonScope();
            Bind<IRedirectionHandler>().To<RedirectionHandler>().InSingletonScope();
            Bind<ISystemSoundHandler>().To<SystemSoundHandler>().InSingletonScope();
            // OnActivation calls LoadRingTones once, when the singleton is first created and
            // before it is handed to the requester.
            Bind<IRingtoneHandler>().To<RingtoneHandler>().InSingletonScope().OnActivation((x) => x.LoadRingTones());
            Bind<IJournalHandler>().To<JournalHandler>().InSingletonScope();
            Bind<IFileHandler>().To<FileHandler>().InSingletonScope();
            Bind<IScreenSaverHandler>().To<ScreenSaverHandler>().InSingletonScope();
            Bind<IVoicemailAudioHandler>().To<VoicemailAudioHandler>().InSingletonScope();
            Bind<IStatePointHandler>().To<StatePointHandler>().InSingletonScope();
            Bind<IDoormaticHandler>().To<DoormaticHandler>().InSingletonScope();
            Bind<ICameraHandler>().To<CameraHandler>().InSingletonScope();
            Bind<IVideoStreamHandler>().To<VideoStreamHandler>().InSingletonScope();
            Bind<IHeadsetHandler>().To<HeadsetHandler>().InSingletonScope();
            Bind<IDoNotDisturbHandler>().To<DoNotDisturbHandler>().InSingletonScope();

            // These three repository services are transient; HandlerInteractivityService is the
            // only singleton in this group.
            Bind<IRingtoneRepositoryService>().To<RingtoneRepositoryService>();
            Bind<IFavoriteRepositoryService>().To<FavoriteRepositoryService>();
            Bind<ICameraInfoRepositoryService>().To<CameraInfoRepositoryService>();
            Bind<IHandlerInteractivityService>().To<HandlerInteractivityService>().InSingletonScope();

            Bind<IBusinessLogicFactory>().ToFactory();

#pragma warning restore  CS8603

            // KernelInstance is the kernel running this Load; KernelProvider.Instance.Get resolves
            // through this stored reference.
            KernelProvider.Instance.Init(this.KernelInstance);
        }
    }
}
