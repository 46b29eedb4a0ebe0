/*
 * Declares one factory that hands out each domain service as its interface, with one Create method
 * per service. Callers get only the interface, and the factory signature does not cover setup:
 * several returned services declare their own Initialize, Init or CleanUp calls, and the playback,
 * queued time and system jingle services are IDisposable.
 */
using Tallavel.Access.DomainLogic.Services.CallReroutingStorageService;
using Tallavel.Access.DomainLogic.Services.CameraDataStorageService;
using Tallavel.Access.DomainLogic.Services.DatabaseSchemaUpdateService;
using Tallavel.Access.DomainLogic.Services.FavoritesStorage;
using Tallavel.Access.DomainLogic.Services.JinglePlaybackService;
using Tallavel.Access.DomainLogic.Services.JournalViewTrackerService;
using Tallavel.Access.DomainLogic.Services.PlaybackService;
using Tallavel.Access.DomainLogic.Services.QueuedTimeService;
using Tallavel.Access.DomainLogic.Services.RingToneMappingStorageService;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;

namespace Tallavel.Access.DomainLogic.Services;

/// <summary>
/// Business logic service factory interface.
/// </summary>
public interface IBusinessLogicServiceFactory {

    ISubscriptionTrackingService CreateSubscriptionTrackingService();

    IFavoritesStorageService CreateFavoritesStorageService();

    /// <summary>
    /// The returned IPlaybackService is IDisposable, as is the service from
    /// CreateSystemJinglePlaybackService.
    /// </summary>
    IPlaybackService CreatePlaybackService();

    IRingToneMappingStorageService CreateRingToneMappingStorageService();

    ICallReroutingStorageService CreateCallReroutingStorageService();

    IJournalViewTrackerService CreateIJournalViewTrackerService();

    ICameraDataStorageService CreateCameraDataStorageService();

    IQueuedTimeService CreateQueuedTimeService();

    ISystemJinglePlaybackService CreateSystemJinglePlaybackService();

    /// <summary>
    /// The returned service offers CheckIsUpdateRequired next to UpdateDatabaseSchema, so a caller
    /// can test before updating.
    /// </summary>
    IDatabaseSchemaUpdateService CreateDatabaseSchemaUpdateService();
}
