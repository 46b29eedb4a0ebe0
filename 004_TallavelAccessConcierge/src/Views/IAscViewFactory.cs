/*
 * Declares creation of the main concierge window view from its already-built main window view
 * model.
 */
using Tallavel.Access.Concierge.ViewModels;
using Tallavel.Access.Concierge.Views.MainPages;

namespace Tallavel.Access.Concierge.Views
{
    public interface IAscViewFactory
    {
        // Main
        ConciergeWindowView CreateConciergeWindowView(ConciergeMainWindowViewModel viewModel);
    }
}
