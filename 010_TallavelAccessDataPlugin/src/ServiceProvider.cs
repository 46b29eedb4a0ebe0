using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;

namespace Tallavel.Access.DataPlugin
{
    /// <summary>
    /// Hands out the services through the service factory on every read; the services are
    /// singletons of the kernel, so every read returns the same instance.
    /// </summary>
    internal class ServiceProvider : IServiceProvider
    {
        private readonly IServiceFactory serviceFactory;

        public ServiceProvider([NotNull] IServiceFactory serviceFactory)
        {
            this.serviceFactory = serviceFactory;
        }

        public IConnectionService ConnectionService => serviceFactory.CreateConnectionService();

        public IFileService FileService => serviceFactory.CreateFileService();

        public ISubscriptionService SubscriptionService => serviceFactory.CreateSubscriptionService();

        public IRecordsService RecordsService => serviceFactory.CreateRecordsService();

        public IVideoService VideoService => serviceFactory.CreateVideoService();

        public IStatePointService StatePointService => serviceFactory.CreateStatePointService();
    }
}
