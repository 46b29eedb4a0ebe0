using System.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench;

/// <summary>
/// The user's own door function on the service panel. The panel swaps the wrapped view model as
/// the session's door function appears and goes (null when there is none), while its toggle
/// stays bound to this wrapper. Without a door function the wrapper is read-only.
/// </summary>
public class DoorFunctionWrapper : PropertyChangedImplementation
{
    private DoorFunctionViewModel wrappedViewModel_;

    public DoorFunctionViewModel WrappedViewModel => wrappedViewModel_;

    public bool IsReadOnly => wrappedViewModel_ == null || wrappedViewModel_.IsReadOnly;

    public void Update(DoorFunctionViewModel viewModel)
    {
        if (ReferenceEquals(wrappedViewModel_, viewModel))
            return;

        if (wrappedViewModel_ != null)
            wrappedViewModel_.PropertyChanged -= WrappedViewModel_PropertyChanged;

        wrappedViewModel_ = viewModel;

        if (wrappedViewModel_ != null)
            wrappedViewModel_.PropertyChanged += WrappedViewModel_PropertyChanged;

        OnPropertyChanged(nameof(WrappedViewModel));
        OnPropertyChanged(nameof(IsReadOnly));
    }

    private void WrappedViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(DoorFunctionViewModel.IsReadOnly))
            OnPropertyChanged(nameof(IsReadOnly));
    }
}
