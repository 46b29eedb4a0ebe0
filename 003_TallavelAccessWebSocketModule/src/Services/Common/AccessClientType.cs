/*
 * Client kinds; AccessSmartHomeTabletStarter is an alias equal to Asht, not a separate value.
 */
namespace Tallavel.Access.WebSocketModule.Services.Common
{
    public enum AccessClientType
    {
        None,
        Asc,
        Asht,
        Sip,
        App,
        AccessSmartHomeTabletStarter = Asht
    }
}
