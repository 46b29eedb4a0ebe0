/*
 * Carries the result of one VCard operation, identified by its request id, to event subscribers;
 * instances come only from the static Create factory because the constructor is private.
 */
using System;

namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    public class VCardCrudOperationExecutedEventArgs : EventArgs
    {
        private VCardCrudOperationExecutedEventArgs(Guid requestId, VCardViewModel viewModel, VCardCrudOperation crudOperation)
        {
            ViewModel = viewModel;
            CrudOperation = crudOperation;
            RequestId = requestId;
        }

        public Guid RequestId { get; }
        public VCardViewModel ViewModel { get; }
        public VCardCrudOperation CrudOperation { get; }
        /// <summary>
        /// This is the only settable member, so a publisher or handler can mark the operation
        /// failed after creation; it starts as false.
        /// </summary>
        public bool HasFailed { get; set; }

        public static VCardCrudOperationExecutedEventArgs Create(Guid requestId, VCardViewModel viewModel, VCardCrudOperation crudOperation) =>
            new VCardCrudOperationExecutedEventArgs(requestId, viewModel, crudOperation);

    }
}
