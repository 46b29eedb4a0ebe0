/*
 * Reads and sets state points for an AccessUser. A single read returns a Task that yields the
 * state point for an address. List loads and set calls return void and report back through the
 * received events and SetStatePointExecuted, so callers must subscribe before calling.
 */
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System;
using System.Threading.Tasks;

namespace Tallavel.Access.DataPlugin.Services.StatePointService
{
    public interface IStatePointService
    {
        event EventHandler<GenericListQueriedEventArgs<CameraDto>> CameraListReceived;
        event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> SwitchListReceived;
        event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> DoormaticListReceived;
        event EventHandler<GenericListQueriedEventArgs<StatePointDto<string>>> RedirectionListReceived;
        event EventHandler<GenericResultEventArgs<StatePointBaseDto>> SetStatePointExecuted;
        event EventHandler<GenericListQueriedEventArgs<StatePointDto<bool>>> DoNotDisturbListReceived;

        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }


        Task<StatePointBaseDto> GetStatePoint([NotNull] AccessUser accessUser, [NotNull] string statePointAddress);

        void LoadList([NotNull] AccessUser accessUser, StatePointTypeList listType);
        void SetStatePoint([NotNull] AccessUser accessUser, [NotNull] StatePointDto<bool> statePointDto);
        /// <summary>
        /// The compiler picks this overload or the one above by the DTO's value type, string or
        /// bool, matching the string and bool list events.
        /// </summary>
        void SetStatePoint([NotNull] AccessUser accessUser, [NotNull] StatePointDto<string> statePointDto);
    }

    /// <summary>
    /// Each alias shares its member's value: CameraList equals Camera (1), DayAndNight equals
    /// DoNotDisturb (3), DoormaticList equals Doormatic (4) and Redirections equals Redirection
    /// (5). A switch cannot list both names of a pair, and ToString on such a value may print
    /// either name.
    /// </summary>
    public enum StatePointTypeList
    {
        Switch,
        Camera,
        Presence,
        DoNotDisturb,
        Doormatic,
        Redirection,
        // Names the business logic uses for the same members.
        CameraList = Camera,
        DayAndNight = DoNotDisturb,
        DoormaticList = Doormatic,
        Redirections = Redirection
    }
}
