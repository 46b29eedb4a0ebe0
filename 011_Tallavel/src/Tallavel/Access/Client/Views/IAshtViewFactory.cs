/*
 * Creates the two main windows, each from its matching view model, so callers must build the view
 * model before asking for the window.
 */
using Tallavel.Access.Client.Views.MainPages;
using Tallavel.Access.Client.Views.Widget;
using Tallavel.Access.Client.ViewModels.MainPages;
using Tallavel.Access.Client.ViewModels.Widget;

namespace Tallavel.Access.Client.Views
{
    public interface IAshtViewFactory
    {
        ClientMainWindowView CreateClientMainWindowView(ClientMainWindowViewModel viewModel);
        WidgetMainWindowView CreateWidgetMainWindowView(WidgetMainWindowViewModel viewModel);
    }
}
