/*
 * Manages state point subscriptions for AccessUsers and raises one change event per state point
 * kind. System subscriptions are added and removed as a group, while per-user subscriptions take a
 * single address or an array of them. AddSystemSubscriptions defaults useWait to true; since the
 * default is compiled into each call site, changing it reaches callers only after they are
 * rebuilt.
 */
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System;
using JetBrains.Annotations;
using Ninject;

namespace Tallavel.Access.DataPlugin.Services.SubscriptionService
{
    public interface ISubscriptionService : IDisposable
    {
        /// <summary>
        /// Each event carries a StatePointDto typed by value: contact status for presence, camera
        /// status for cameras, string for redirection, and bool for the other kinds.
        /// </summary>
        event EventHandler<EventArgs<StatePointDto<ServerContactStatus>>> PresenceStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<ServerCameraStatus>>> CameraStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<bool>>> DndStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<string>>> RedirectionStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<bool>>> SwitchStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<bool>>> DoorStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<bool>>> LightStatePointChanged;
        event EventHandler<EventArgs<StatePointDto<bool>>> DoormaticStatePointChanged;


        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }

        /// <summary>
        /// Adds the system subscriptions.
        /// </summary>
        void AddSystemSubscriptions(bool useWait = true);

        /// <summary>
        /// Removes the system subscriptions.
        /// </summary>
        void RemoveSystemSubscriptions();

        void AddStatePointSubscription([NotNull] AccessUser accessUser, [NotNull] string address);
        /// <summary>
        /// The array overload adds several addresses in one call; the overload above adds a single
        /// one.
        /// </summary>
        void AddStatePointSubscription(AccessUser accessUser, string[] addedAddresses);

        /// <summary>
        /// Removes the state point subscription.
        /// </summary>
        void RemoveStatePointSubscription([NotNull] AccessUser accessUser, [NotNull] string address);
        void RemoveStatePointSubscription(AccessUser accessUser, string[] addressesToDelete);
    }

    /// <summary>
    /// Established aliases Added (value 1), so both names compare equal; Initializing (0) is what
    /// an unset field holds.
    /// </summary>
    public enum SystemSubscriptionState
    {
        Initializing,
        Added,
        Removed,
        // Names the business logic uses for the same members.
        Established = Added
    }

    /// <summary>
    /// Add is 0, so an unset SubscriptionChange reads as Add, not Removal.
    /// </summary>
    public enum SubscriptionChange
    {
        Add,
        Removal
    }

    /// <summary>
    /// Default (0) is what an uninitialized value holds; the other seven members run from
    /// StatePoint 1 to Voicemail 7 in declared order.
    /// </summary>
    public enum SubscriptionTarget
    {
        Default,
        StatePoint,
        CallField,
        Contact,
        Table,
        CallDetails,
        GrabPic,
        Voicemail
    }
}
