/*
 * Tells the full window's view model apart from the widget window's view model.
 */
namespace Tallavel.Access.Client.ViewModels
{
    public enum ClientViewModel
    {
        FullViewModel,
        WidgetViewModel
    }
}
