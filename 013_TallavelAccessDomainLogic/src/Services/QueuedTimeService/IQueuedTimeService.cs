/*
 * Declares a disposable queue of QueuedItem entries with Init and CleanUp calls; items are added
 * whole and removed by string key.
 */
namespace Tallavel.Access.DomainLogic.Services.QueuedTimeService;

using System;

public interface IQueuedTimeService : IDisposable {

    void Init();

    void CleanUp();

    void EnqueueItem(QueuedItem queuedItem);

    void DequeuedItem(string key);
}
