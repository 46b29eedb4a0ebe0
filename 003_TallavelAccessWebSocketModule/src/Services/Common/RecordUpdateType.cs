namespace Tallavel.Access.WebSocketModule.Services.Common
{
    public enum RecordUpdateType
    {
        /// <summary>
        /// None is the default value, so an unset field reads as None.
        /// </summary>
        None,
        Added,
        Updated,
        Removed,

        // The names the domain logic uses for the same changes.
        Create = Added,
        Insert = Added,
        Delete = Removed,
        Remove = Removed
    }
}
