namespace ObmeVia
{
    /// <summary>
    /// The kind of Bluetooth list a pairing list callback carries: the devices paired with the
    /// adapter, or the devices a search found currently available.
    /// </summary>
    public enum PairingListType
    {
        Paired = 0,
        CurrentlyAvailable = 1,
    }
}
