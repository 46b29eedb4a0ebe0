namespace Tallavel.Access.Concierge.ViewModels.SystemFunctions
{
    /// <summary>
    /// Sections of the system functions work page, one per entry.
    /// </summary>
    public enum SystemFunctionsWorkPageItem
    {
        CallRerouting, // Targets: Intern, Externe VIP, Aussenstelle / Durchsage
        DoorFunctions, // Ext. Taster
        DoNotDisturb // Nicht stören
    }
}
