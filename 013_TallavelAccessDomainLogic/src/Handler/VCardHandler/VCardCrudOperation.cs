namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    /// <summary>
    /// The address book operation a VCardCrudOperationExecutedEventArgs reports.
    /// </summary>
    public enum VCardCrudOperation
    {
        Create,
        Update,
        Delete
    }
}
