namespace Tallavel.Access.SipPlugin.Entities.PhoneService
{
    /// <summary>
    /// Outcome of a call as the call records keep it.
    /// </summary>
    public enum AccessCallType
    {
        None,
        Missed,
        Done,
        Failed
    }
}
