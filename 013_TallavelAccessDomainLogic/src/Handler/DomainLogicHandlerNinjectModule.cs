/*
 * Registers the domain-logic types with Ninject. AppCommons, SharedData and SessionData are bound
 * as singletons, so every handler built by the kernel receives the same three instances and sees
 * the same session and settings state. Most handler interfaces get Ninject's default transient
 * scope, which produces a new implementation on each resolution. The audio replay, settings and
 * window-state handlers are kept as single instances. IHandlerFactory and ICallViewModelFactory
 * have no hand-written implementation; the factory extension generates them.
 */
using Ninject.Extensions.Factory;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Ninject.Modules;

namespace Tallavel.Access.DomainLogic.Handler
{
    internal class DomainLogicHandlerNinjectModule : NinjectModule
    {
        public override void Load()
        {
            Bind<AppCommons>().ToSelf().InSingletonScope();
            Bind<SharedData>().ToSelf().InSingletonScope();
            Bind<SessionData>().ToSelf().InSingletonScope();

            // Handler
            Bind<IAccessSessionHandler>().To<AccessSessionHandlerImplementation>();
            // Singleton, so every consumer of IAudioReplayHandler shares one instance.
            Bind<IAudioReplayHandler>().To<AudioReplayHandlerImplementation>().InSingletonScope();
            Bind<IAutomationHandler>().To<AutomationHandlerImplementation>();
            Bind<IAwayHandler>().To<AwayHandlerImplementation>();
            Bind<ICallDetailRecordHandler>().To<CallDetailRecordHandlerImplementation>();

            Bind<ICallHandler>().To<CallHandlerImplementation>();
            Bind<ICallReroutingHandler>().To<CallReroutingHandlerImplementation>();

            Bind<ICameraHandler>().To<CameraHandlerImplementation>();
            Bind<IDoorFunctionHandler>().To<DoorFunctionHandlerImplementation>();

            Bind<ISettingsHandler>().To<SettingsHandlerImplementation>().InSingletonScope();

            Bind<IStreamHandler>().To<StreamHandlerImplementation>();
            Bind<IVCardHandler>().To<VCardHandlerImplementation>();
            Bind<IVoiceMailRecordHandler>().To<VoiceMailRecordHandlerImplementation>();

            Bind<IImageMemoryHandler>().To<ImageMemoryHandlerImplementation>();

            Bind<IPortersFunctionHandler>().To<PortersFunctionHandlerImplementation>();
            // A single instance matters here: the constructor subscribes to call-list messages and
            // keeps the previous call count, so one object holds one subscription and one counter.
            Bind<IWindowStateHandler>().To<WindowStateHandlerImplementation>().InSingletonScope();

            // Ninject.Extensions.Factory builds this factory at runtime, and calls on it are
            // resolved through the instance provider returned by this lambda.
            Bind<IHandlerFactory>().ToFactory(
                () => new TypeMatchingArgumentInheritanceInstanceProvider());
            Bind<ICallViewModelFactory>().ToFactory(
          () => new TypeMatchingArgumentInheritanceInstanceProvider());
        }
    }
}
