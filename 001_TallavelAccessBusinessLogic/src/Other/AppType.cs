namespace Tallavel.Access.BusinessLogic.Other
{
    /// <summary>
    /// Passed to CheckForUpdate; values are explicit, so keep them fixed.
    /// </summary>
    public enum AppType
    {
        Asht = 0,

        Asc = 1,

        // Other names of the two programs, as the callers name them: the softphone is the ASHT, the
        // porter's desk the ASC. They take the same values, so the app lock, the update check and
        // the data folder treat them alike.
        Phone = Asht,

        Superuser = Asht,

        ServerAdmin = Asht,

        Concierge = Asc,

        // Variants that only switch parts of the views; no program here runs as one of them.
        Client = 2,

        App = 3,

        Video = 4,

        OfflineTallavelApp = 5,
    }
}
