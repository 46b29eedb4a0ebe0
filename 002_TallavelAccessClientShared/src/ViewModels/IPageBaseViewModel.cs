namespace Tallavel.Access.ClientShared.ViewModels;

/// <summary>
///     What a page offers to the page that holds it: the holder closes its pages through this,
///     e.g. a work page closes each of its work items on shutdown.
/// </summary>
public interface IPageBaseViewModel
{
    /// <summary>
    ///     Method is called when the ViewModel is closed/unloaded.
    /// </summary>
    void PageClosing(bool isShutDown = false);
}
