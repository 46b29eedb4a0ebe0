using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.VideoReceiverModule.DomainLogic;

namespace Tallavel.Access.VideoReceiverModule
{
    /// <summary>
    /// One factory for the whole program, because it hands out the ports. Receivers and sources
    /// are made through IVideoDomainLogicFactory, whose arguments are matched by name.
    /// </summary>
    public class VideoReceiverNinjectModule : NinjectModule
    {
        public override void Load()
        {
            LoggerProvider.Kernel = Kernel;

            Bind<IVideoSourceFactory>().To<VideoSourceFactoryImplementation>().InSingletonScope();

            Bind<IVideoDomainLogicFactory>().ToFactory();

            Bind<IRtpReceiver>().To<RtpReceiverImplementation>();

            Bind<IVideoSource>().To<VideoSourceImplementation>();
        }
    }
}
