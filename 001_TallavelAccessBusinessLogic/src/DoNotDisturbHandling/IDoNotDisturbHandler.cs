using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallavel.Access.BusinessLogic.DoNotDisturbHandling
{
    /// <summary>
    /// State points are addressed by access system id plus device address, the same pair for both
    /// the check and the switch.
    /// </summary>
    public interface IDoNotDisturbHandler
    {
        event System.EventHandler<ListUpdatedEventArgs<DoNotDisturbViewModel>> CurrentViewModelsUpdated;

        IReadOnlyCollection<DoNotDisturbViewModel> CurrentViewModels { get; }

        void LoadDoNotDisturbStatePoints();

        void Reset();

        /// <summary>
        /// Asynchronous check for the same system id and address that SwitchDoNotDisturb takes.
        /// </summary>
        Task<bool> CanSwitchDoNotDisturb(int systemId, string address);

        /// <summary>
        /// Toggles the selected state point
        /// </summary>
        /// <param name="systemId">The id of the selected access system</param>
        /// <param name="address">The device address of the state point</param>
        /// <param name="value">The new state of the state point</param>
        Task<bool> SwitchDoNotDisturb(int systemId, string address, bool value);
    }
}
