namespace Tallavel.Access.DomainLogic.Handler.AutomationHandler
{
    using System;
    using System.Collections.ObjectModel;

    using Tallavel.Access.DomainLogic.Miscellaneous;

    /// <summary>
    /// The switchable IO state points of the server (lights, doors, switches) and their favourite
    /// flags.
    /// </summary>
    public interface IAutomationHandler
    {
        ObservableCollection<AutomationViewModel> AutomationItemList { get; }

        Result AddToFavorites(AutomationViewModel item);

        Result RemoveFromFavorites(AutomationViewModel item);

        Result RetrieveAutomationItemList();

        /// <summary>
        /// Sets the state point to targetState; the id is that of the request sent.
        /// </summary>
        Result<Guid> SwitchAutomationItem(AutomationViewModel item, bool targetState);

        /// <summary>
        /// Toggles the state point (door opener, light impulse).
        /// </summary>
        Result<Guid> SwitchAutomationItem(AutomationViewModel item);
    }
}
