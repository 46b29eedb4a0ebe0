namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// None is the zero value, so an unset selection type reads as None.
    /// </summary>
    public enum SelectionType
    {
        None,

        Call,

        Participant,

        DirectDial,
    }
}
