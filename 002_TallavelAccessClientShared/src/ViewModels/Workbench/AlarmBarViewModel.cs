using System.Collections.ObjectModel;
using System.Windows.Input;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;

namespace Tallavel.Access.ClientShared.ViewModels.Workbench;

/// <summary>
///     Class AlarmBarViewModel.
/// </summary>
public class AlarmBarViewModel : NotificationLoggingBase
{
    #region Public Properties

    /// <summary>
    ///     Gets the alarm collection.
    /// </summary>
    /// <value>The alarm collection.</value>
    public ObservableCollection<object> AlarmCollection { get; } = new ObservableCollection<object>();

    #endregion

    #region Con(De)structors

    /// <summary>
    ///     Initializes a new instance of the <see cref="AlarmBarViewModel" /> class.
    /// </summary>
    public AlarmBarViewModel(ILogger logger)
        : base(logger)
    {
    }
    #endregion

    #region Public Methods and Operators

    public ICommand AlarmCallCommand { get; }

    public ICommand AlarmRemoveCommand { get; }
    #endregion

    /// <summary>
    /// Both hooks do nothing, so opening or closing the alarm bar leaves AlarmCollection unchanged.
    /// </summary>
    public void PageOpening()
    {
        // Stub
    }

    public void PageClosing()
    {
        // Stub
    }
}
