/*
 * Call outcomes by direction; 0 means the status is not known.
 */
namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public enum CallDetailStatus
    {
        Unknown = 0,

        IncomingSuccess = 1,

        IncomingFailed = 2,

        OutgoingSuccess = 3,

        OutgoingFail = 4
    }
}
