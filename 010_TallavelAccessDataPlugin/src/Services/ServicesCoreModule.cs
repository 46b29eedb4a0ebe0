/*
 * Registers the data plugin's services with Ninject when the kernel loads this module. Most
 * services are singletons, so every consumer shares one instance and its state. The JSON service
 * is resolved fresh each time. The two factory interfaces get generated implementations that
 * resolve their products from the same kernel.
 */
using JetBrains.Annotations;
using Ninject.Extensions.Factory;
using Ninject.Modules;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.CtiService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;

namespace Tallavel.Access.DataPlugin.Services
{
    /// <summary>
    /// Tells JetBrains code analysis that the class is used even though no code constructs it
    /// directly, since Ninject instantiates modules itself.
    /// </summary>
    [UsedImplicitly]
    public class ServicesCoreModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IConnectionService>().To<ConnectionService.ConnectionService>().InSingletonScope();
            Bind<IFileService>().To<FileService.FileService>().InSingletonScope();
            Bind<IRecordsService>().To<RecordService.RecordsService>().InSingletonScope();
            Bind<ISubscriptionService>().To<SubscriptionService.SubscriptionService>().InSingletonScope();
            Bind<ITableSubscriptionService>().To<TableSubscriptionService.TableSubscriptionService>().InSingletonScope();
            Bind<IStatePointService>().To<StatePointService.StatePointService>().InSingletonScope();
            Bind<IVideoService>().To<VideoService.VideoService>().InSingletonScope();
            Bind<ICtiService>().To<CtiService.CtiService>().InSingletonScope();
            // With no scope given, Ninject uses transient scope, so each request for IJsonService
            // builds a new JsonService.
            Bind<IJsonService>().To<JsonService.JsonService>();
            Bind<ServiceHelper>().ToSelf().InSingletonScope();
            // ToFactory comes from the factory extension and builds an implementation of the
            // interface at runtime whose methods ask the kernel for instances.
            Bind<IServiceFactory>().ToFactory();
            Bind<IDataServiceFactory>().ToFactory();
        }
    }
}
