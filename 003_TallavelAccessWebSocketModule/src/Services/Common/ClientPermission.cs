namespace Tallavel.Access.WebSocketModule.Services.Common
{
    /// <summary>
    /// Member order fixes the numbers 0 to 3 that ClientPermissionJsonConverter reads and writes.
    /// </summary>
    public enum ClientPermission
    {
        None,
        Read,
        Write,
        ReadWrite
    }
}
