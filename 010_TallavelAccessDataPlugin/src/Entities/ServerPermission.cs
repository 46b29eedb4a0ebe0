namespace Tallavel.Access.DataPlugin.Entities
{
    public enum ServerPermission
    {
        Read = 0,
        Write = 1,
        /// <summary>
        /// ReadWrite is its own value 2, not Read and Write combined as flags.
        /// </summary>
        ReadWrite = 2
    }
}
