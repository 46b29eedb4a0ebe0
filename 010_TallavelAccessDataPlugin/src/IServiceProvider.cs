/*
 * Exposes six services as properties; CTI and table subscriptions, which the factory can create,
 * are not among them. Inside this namespace the name refers to this interface rather than
 * System.IServiceProvider.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;

namespace Tallavel.Access.DataPlugin
{
    public interface IServiceProvider
    {
        IConnectionService ConnectionService { get; }

        IFileService FileService { get; }

        ISubscriptionService SubscriptionService { get; }

        IRecordsService RecordsService { get; }

        IVideoService VideoService { get; }

        IStatePointService StatePointService { get; }
    }
}
