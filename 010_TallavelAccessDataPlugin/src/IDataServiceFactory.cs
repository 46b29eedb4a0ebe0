/*
 * Creates each of the plugin's eight services through its own method, covering connection, files,
 * subscriptions, records, video, state points, CTI and table subscriptions. Whether a call returns
 * a new instance is left to the implementation.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.CtiService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Tallavel.Access.DataPlugin.Services.VideoService;

namespace Tallavel.Access.DataPlugin
{
    public interface IDataServiceFactory
    {
        IConnectionService CreateConnectionService();

        IFileService CreateFileService();

        ISubscriptionService CreateSubscriptionService();

        IRecordsService CreateRecordsService();

        IVideoService CreateVideoService();

        IStatePointService CreateStatePointService();

        ICtiService CreateCtiService();

        ITableSubscriptionService CreateTableSubscriptionService();
    }
}
