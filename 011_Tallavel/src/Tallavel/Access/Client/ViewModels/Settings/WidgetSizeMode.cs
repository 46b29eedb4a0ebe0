/*
 * Widget size choices. Default is zero, so an unset value means Default.
 */
namespace Tallavel.Access.Client.ViewModels.Settings
{
    public enum WidgetSizeMode
    {
        Default = 0, // must be first
        Large,
        Small,
    }
}
