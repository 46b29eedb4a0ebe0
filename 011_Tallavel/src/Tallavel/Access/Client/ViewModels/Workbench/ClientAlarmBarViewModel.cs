/*
 * A client alarm bar that adds nothing to AlarmBarViewModel and only passes the logger on.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ViewModels.Workbench;

namespace Tallavel.Access.Client.ViewModels.Workbench
{
    public class ClientAlarmBarViewModel : AlarmBarViewModel
    {
        public ClientAlarmBarViewModel(ILogger logger) : base(logger)
        {

        }
    }
}
