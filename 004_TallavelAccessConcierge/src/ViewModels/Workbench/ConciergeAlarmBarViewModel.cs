/*
 * Concierge alarm bar view model; it only passes the injected logger to AlarmBarViewModel.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels.Workbench;

namespace Tallavel.Access.Concierge.ViewModels.Workbench
{
    public sealed class ConciergeAlarmBarViewModel :
        AlarmBarViewModel
    {
        public ConciergeAlarmBarViewModel(ILogger logger)
            : base(logger)
        {
        }
    }
}
