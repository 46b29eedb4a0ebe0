using System.Collections.ObjectModel;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;

/// <summary>
/// The user's call history (server table "callDetails") and which entries the user has seen.
/// </summary>
public interface ICallDetailRecordHandler
{
    ObservableCollection<CallDetailRecordViewModel> CallDetailRecordList { get; }

    Result RetrieveCallDetailRecords();

    Result RemoveCallDetailRecords(in ReadOnlyCollection<CallDetailRecordViewModel> recordsToDelete);

    /// <summary>
    /// Marks every record as seen.
    /// </summary>
    Result AcknowledgeCallDetailsRecords();
}
