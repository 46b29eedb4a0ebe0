/*
 * Call states; Created is value 0 and so the default.
 */
namespace Tallavel.Access.WebSocketModule.Services.TelephonyService
{
    public enum CallState
    {
        Created,
        Ring,
        Online,
        Invited,
        OnHold
    }
}
