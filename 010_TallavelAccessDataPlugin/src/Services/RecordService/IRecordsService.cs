/*
 * Loads and deletes records in user tables, and adds, modifies and deletes contacts. Every method
 * returns void, so loaded lists arrive through the four Loaded events, one per record kind.
 */
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using System;

namespace Tallavel.Access.DataPlugin.Services.RecordService
{
    public interface IRecordsService
    {
        event EventHandler<GenericListQueriedEventArgs<ContactDto>> ContactListLoaded;
        event EventHandler<GenericListQueriedEventArgs<CallDetailRecordDto>> CallDetailRecordsLoaded;
        event EventHandler<GenericListQueriedEventArgs<VoicemailRecordDto>> VoicemailRecordsLoaded;
        event EventHandler<GenericListQueriedEventArgs<GrabPicRecordDto>> GrabPicRecordsLoaded;

        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }

        void AddContact([NotNull] ContactDto contact);
        void ModifyContact([NotNull] ContactDto contact);
        void DeleteContact([NotNull] ContactDto contact);

        void LoadRecords(UserTable userTable);

        /// <summary>
        /// The overload without an accessUser leaves the choice of user to the implementation; use
        /// this one to target a specific user.
        /// </summary>
        void LoadRecords(UserTable userTable, AccessUser accessUser);

        /// <summary>
        /// Takes an array of record ids, so one call can delete several records.
        /// </summary>
        void DeleteRecord(UserTable userTable, Guid[] recordId);

        void DeleteRecord(UserTable userTable, AccessUser accessUser, Guid[] recordId);
    }
}
