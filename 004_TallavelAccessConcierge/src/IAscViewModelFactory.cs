/*
 * Declares the factory contract for the concierge application's view models. It covers the
 * contacts page with its edit and overview modes, direct dial, the communication page, the system
 * functions page and its forwarding view, and the connect content view model. Each method returns
 * a concrete type rather than an interface.
 */
using Tallavel.Access.Concierge.Contacts.ViewModels;
using Tallavel.Access.Concierge.DirectDial.ViewModels;
using Tallavel.Access.Concierge.TallavelConnect.ViewModels;
using Tallavel.Access.Concierge.Communication.ViewModels;
using Tallavel.Access.Concierge.SystemFunctions.ViewModels;

namespace Tallavel.Access.Concierge
{
    public interface IAscViewModelFactory
    {
        TallavelConnectContentViewModel CreateTallavelConnectContentViewModel();
        ContactsPageViewModel CreateContactsPageViewModel();
        ContactsEditModeViewModel CreateContactsEditModeViewModel();
        ContactsOverviewModeViewModel CreateContactsOverviewModeViewModel();
        DirectDialViewModel CreateDirectDialViewModel();
        CommunicationPageViewModel CreateCommunicationPageViewModel();
        SystemFunctionsForwardingViewModel CreateSystemFunctionsForwardingViewModel();
        SystemFunctionsPageViewModel CreateSystemFunctionsPageViewModel();
    }
}
