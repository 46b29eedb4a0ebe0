using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.VCardHandler
{
    /// <summary>
    /// The address book: the contacts of the server with their presence, the user's external
    /// contacts (create, update, remove) and the favourite flags.
    /// </summary>
    public interface IVCardHandler
    {
        event EventHandler<VCardCrudOperationExecutedEventArgs> VCardCrudOperationExecuted;

        ObservableCollection<VCardViewModel> VCards { get; }

        Result AddToFavorites(VCardViewModel viewModel);

        Result RemoveFromFavorites(VCardViewModel viewModel);

        Result CreateVCard(VCardViewModel viewModel);

        Result UpdateVCard(VCardViewModel viewModel);

        Result RemoveVCard(VCardViewModel viewModel);

        /// <summary>
        /// Finds the contact of a call number: whether it supports the porter's desk video and its
        /// custom image.
        /// </summary>
        Result ResolveNumber(string number, out bool isPortersDeskSupported, out byte[] image);
    }
}
