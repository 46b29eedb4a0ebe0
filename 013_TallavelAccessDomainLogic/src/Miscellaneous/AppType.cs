namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    /// <summary>
    /// The product the program runs as: the desk client (ASHT, house phone) or the concierge
    /// (ASC, porter's desk). It picks the local data folder, the settings files and the porter's
    /// functions. The other names are those the programs and view models use for the same two
    /// products.
    /// </summary>
    public enum AppType
    {
        Asht = 0,
        Console = Asht,
        App = Asht,
        COMMUNITY = Asht,

        Asc = 1,
        Porter = Asc,
        Service = Asc,
        ConciergeApp = Asc,
        ARK = Asc,
        FullClient = Asc,
        OnSitePanel = Asc,
        MobileClient = Asc,
        Touchpanel = Asc
    }
}
