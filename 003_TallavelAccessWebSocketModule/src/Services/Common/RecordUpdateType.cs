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
        Removed
    }
}
