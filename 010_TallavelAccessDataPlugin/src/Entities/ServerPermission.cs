namespace Tallavel.Access.DataPlugin.Entities
{
    public enum ServerPermission
    {
        Read = 0,
        Write = 1,
        /// <summary>
        /// ReadWrite is its own value 2, not Read and Write combined as flags.
        /// </summary>
        ReadWrite = 2,
        // The wire knows "r", "w" and "rw" only. The rights the business logic checks map onto
        // them: the read-only names onto Read, the switch and execute rights onto ReadWrite.
        ReadOnly = Read,
        Off = Read,
        WriteAck = ReadWrite,
        ReadWriteSwitch = ReadWrite,
        ReadWriteExec = ReadWrite,
        ReadWirelessPerm = ReadWrite,
        ReadWirelessCritical = ReadWrite
    }
}
