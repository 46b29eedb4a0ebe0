/*
 * Subscribes an AccessUser to contact lists, the call field, call detail records, grab pictures
 * and system subscriptions, with a matching Add and Remove method for each target. Updates arrive
 * only through events: plain lists for contacts and the call field, typed table updates for the
 * record tables, and SystemSubscriptionChanged for system subscription state. The service is
 * disposable.
 */
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using System;

namespace Tallavel.Access.DataPlugin.Services.TableSubscriptionService
{
    public interface ITableSubscriptionService : IDisposable
    {
        event EventHandler<GenericListEventArgs<ContactDto>> ContactListUpdated;
        event EventHandler<GenericListEventArgs<CallFieldItem>> CallFieldUpdated;
        event EventHandler<TableSubscriptionUpdatedEventArgs<CallDetailRecordDto>> CallDetailRecordUpdated;
        event EventHandler<TableSubscriptionUpdatedEventArgs<VoicemailRecordDto>> VoicemailRecordsUpdated;
        event EventHandler<TableSubscriptionUpdatedEventArgs<GrabPicRecordDto>> GrabPicUpdated;
        event EventHandler<SystemSubscriptionChangedEventArgs> SystemSubscriptionChanged;

        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }

        /// <summary>
        /// Each Add method here pairs with the Remove method for the same target below.
        /// </summary>
        void AddSystemSubscriptions(AccessUser accessUser);
        void AddContactListSubscription(AccessUser accessUser);
        void AddCallFieldSubscription(AccessUser accessUser);
        void AddCallDetailRecordSubscription(AccessUser accessUser);
        void AddGrabPicSubscription(AccessUser accessUser);
        void RemoveSystemSubscriptions(AccessUser accessUser);
        void RemoveContactListSubscription(AccessUser accessUser);
        void RemoveCallFieldSubscription(AccessUser accessUser);
        void RemoveCallDetailRecordSubscription(AccessUser accessUser);
        void RemoveGrabPicSubscription(AccessUser accessUser);
    }

    /// <summary>
    /// Unknown (0) is the default. Add aliases TableRecordAdded (1) and Delete aliases
    /// TableRecordDeleted (3), so a switch can use only one name of each pair, and ToString may
    /// print either.
    /// </summary>
    public enum TableUpdateType
    {
        Unknown,
        TableRecordAdded,
        TableRecordUpdated,
        TableRecordDeleted,
        TableCreated,
        // Names the business logic uses for the same members.
        Add = TableRecordAdded,
        Delete = TableRecordDeleted
    }
}
