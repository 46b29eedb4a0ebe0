/*
 * Declares one parameterless creation method per softphone view model, so callers get instances
 * with all dependencies injected instead of calling the constructors themselves.
 */
using ValteTo.Communication.ViewModels;
using ValteTo.Root.ViewModels;
using ValteTo.SystemFunctions.ViewModels;
using ValteTo.Widget.ViewModels;

namespace ValteTo
{
    /// <summary>
    /// Creates the view models of the softphone; implemented by the kernel (ToFactory in
    /// AshtCoreModule).
    /// </summary>
    public interface IAshtViewModelFactory
    {
        ValteToContentViewModel CreateValteToContentViewModel();

        ValteToWidgetViewModel CreateValteToWidgetViewModel();

        ValteToStatusBarViewModel CreateValteToStatusBarViewModel();

        ValteToCallListViewModel CreateValteToCallListViewModel();

        AshtAlarmViewModel CreateAshtAlarmViewModel();

        /// <summary>
        /// Returns the communication page, whose opening and closing hooks set up the contact and
        /// favorite lists.
        /// </summary>
        CommunicationPageViewModel CreateCommunicationPageViewModel();

        SystemFunctionsPageViewModel CreateSystemFunctionsPageViewModel();

        SystemFunctionsForwardingViewModel CreateSystemFunctionsForwardingViewModel();
    }
}
