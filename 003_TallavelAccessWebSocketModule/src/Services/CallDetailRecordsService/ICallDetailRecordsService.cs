/*
 * Call detail records use the shared table-service contract as is, adding no members.
 */
namespace Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService
{
    using Common;

    public interface ICallDetailRecordsService : ITableService<CallDetailRecord>
    {
    }
}
