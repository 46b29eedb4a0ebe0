using System;
using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Basics;

namespace Tallavel.Access.DomainLogic.Handler.AwayHandler
{
    /// <summary>
    /// The do-not-disturb ("away") state points the user may switch, and their favourite flags.
    /// </summary>
    public interface IAwayHandler
    {
        /// <summary>
        /// Raised with the request id when the server answered a switch request.
        /// </summary>
        event ItemEventHandler<Guid> AwayStatePointSwitched;

        ObservableCollection<AwayViewModel> AwayStatePointList { get; }

        Result RetrieveAwayStatePointList();

        Result<Guid> SwitchAwayStatePoint(AwayViewModel item, bool targetState);

        Result AddToFavorites(AwayViewModel item);

        Result RemoveFromFavorites(AwayViewModel item);
    }
}
