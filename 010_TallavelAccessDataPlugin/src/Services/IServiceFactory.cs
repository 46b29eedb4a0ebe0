/*
 * Creates the plugin's services, so callers ask for a service by interface and never see a
 * concrete type. It has seven creation methods, one per service, and none takes arguments, so
 * choosing a user happens later through each service's own methods.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.CtiService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;

namespace Tallavel.Access.DataPlugin.Services
{
    internal interface IServiceFactory
    {
        IConnectionService CreateConnectionService();
        IFileService CreateFileService();
        ISubscriptionService CreateSubscriptionService();
        IRecordsService CreateRecordsService();
        IVideoService CreateVideoService();
        IStatePointService CreateStatePointService();
        ICtiService CreateCtiService();
    }
}
