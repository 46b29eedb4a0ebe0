/*
 * Contract for state points: LoadStatePoints fills CurrentStatePoints and announces them through
 * StatePointListUpdated, while switching, toggling, the toggle check and lookups are async and
 * keyed by system id and address. The timeout of SwitchStatePoint defaults to 500.
 */
using System;
using System.Threading.Tasks;

namespace Tallavel.Access.BusinessLogic.StatePointHandling
{
    public interface IStatePointHandler
    {
        event EventHandler<ListUpdatedEventArgs<StatePointViewModel>> StatePointListUpdated;

        StatePointViewModel[] CurrentStatePoints { get; }

        int DoorTimeout { get; }

        void Init();

        void LoadStatePoints();

        void Reset();

        Task<bool> SwitchStatePoint(int systemId, string address, object value, int timeout = 500);

        Task<bool> ToggleStatePoint(int systemId, string address);

        Task<bool> CanToggleStatePoint(int systemId, string address);

        Task<StatePointViewModel> GetStatepointViewModel(int systemId, string address);
    }
}
