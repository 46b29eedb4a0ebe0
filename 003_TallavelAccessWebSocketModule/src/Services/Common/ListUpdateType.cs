/*
 * Tells whether a list came from a normal request or from a subscription.
 */
namespace Tallavel.Access.WebSocketModule.Services.Common
{
    public enum ListUpdateType
    {
        Normal,
        Subscription
    }
}
