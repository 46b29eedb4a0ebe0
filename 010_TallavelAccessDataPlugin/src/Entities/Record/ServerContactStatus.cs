namespace Tallavel.Access.DataPlugin.Entities.Record
{
    public enum ServerContactStatus
    {
        /// <summary>
        /// Idle is 0, which ContactDto leaves out when writing.
        /// </summary>
        Idle = 0,

        Offline = 1,

        Ring = 2,

        Call = 3,

        Busy = 4,
        // Names the business logic uses: a status not known yet (left out when written, like
        // Idle), and a camera's presence that is not online.
        Unknown = Idle,
        Unclassified = Offline
    }
}
