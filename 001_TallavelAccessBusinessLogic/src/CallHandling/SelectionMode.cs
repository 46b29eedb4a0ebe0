namespace Tallavel.Access.BusinessLogic.CallHandling
{
    /// <summary>
    /// Default is the zero value, so an unset mode reads as Default.
    /// </summary>
    public enum SelectionMode
    {
        Default,

        Forward,

        ForwardUnattended
    }
}
