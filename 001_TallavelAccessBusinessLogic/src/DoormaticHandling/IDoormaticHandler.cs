/*
 * Contract for door functions. CurrentDoormatics is a read-only list with DoormaticListUpdated as
 * its event. SwitchDoormatic and CanToggleDoormatic address an item by system id and address and
 * return an awaitable bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tallavel.Access.BusinessLogic.DoormaticHandling
{
    public interface IDoormaticHandler
    {
        event System.EventHandler<ListUpdatedEventArgs<DoormaticViewModel>> DoormaticListUpdated;

        IReadOnlyCollection<DoormaticViewModel> CurrentDoormatics { get; }

        DoormaticViewModel UserDoormaticViewModel { get; }

        void Init();

        void LoadDoormatics();

        void Reset();

        Task<bool> SwitchDoormatic(int systemId, string address, bool value);

        Task<bool> CanToggleDoormatic(int systemId, string address);
    }
}
