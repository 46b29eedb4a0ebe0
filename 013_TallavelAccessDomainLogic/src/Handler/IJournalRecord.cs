using System;

namespace Tallavel.Access.DomainLogic.Handler;

/// <summary>
/// One row of the journal (call detail record or voice mail).
/// </summary>
public interface IJournalRecord
{
    Guid Id { get; }

    DateTime TimeStamp { get; }

    string DisplayName { get; }
}
