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
        ReadWrite,

        // The names the domain logic uses: no rights, read only, and the right to change the
        // address book (write, or read and write).
        Unknown = None,
        NoAccess = None,
        ReadAccess = Read,
        ReadOnly = Read,
        ReadOnlyValue = Read,
        ChiefOperator = Write,
        Administrator = ReadWrite,
        ReadWriteValidateValue
    }
}
