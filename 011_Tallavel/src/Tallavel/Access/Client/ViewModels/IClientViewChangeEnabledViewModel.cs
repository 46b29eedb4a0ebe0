/*
 * Lets a view model report whether it belongs to the full or the widget window, and be told that
 * its page view is closing.
 */
namespace Tallavel.Access.Client.ViewModels
{
    public interface IClientViewChangeEnabledViewModel
    {
        ClientViewModel ClientViewModelType { get; }
        void PageViewClosing();
    }
}
