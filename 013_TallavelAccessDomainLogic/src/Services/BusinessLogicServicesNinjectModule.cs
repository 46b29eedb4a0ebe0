/*
 * Registers the domain services with Ninject by binding each service interface to one
 * implementation class. Most bindings are singletons, so every consumer shares one instance and
 * whatever state it holds, such as caches, queues or counters. The playback service and the audio
 * device provider are transient instead. The module also sets up a factory interface that is
 * implemented through Ninject's factory extension.
 */
using Ninject.Extensions.Factory;
using Ninject.Modules;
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

namespace Tallavel.Access.DomainLogic.Services
{
	/// <summary>
	/// Internal, so code outside this assembly cannot name it directly; the domain logic module
	/// loads it through the kernel.
	/// </summary>
	internal class BusinessLogicServicesNinjectModule : NinjectModule
	{
		/// <summary>
		/// Bindings without InSingletonScope produce a new object on each resolution. Here that
		/// applies to IPlaybackService and AudioDeviceProvider.
		/// </summary>
		public override void Load()
		{
			// SUBSCRIPTION TRACKING SERVICE
			Bind<ISubscriptionTrackingService>()
				.To<SubscriptionTrackingServiceImplementation>()
				.InSingletonScope();

			// FAVORITES STORAGE SERVICE
			Bind<IFavoritesStorageService>()
				.To<FavoritesStorageServiceImplementation>()
				.InSingletonScope();

			// PLAYBACK SERVICES
			Bind<IPlaybackService>()
				.To<PlaybackServiceImplementation>();

			// RING TONE MAPPINGS STORAGE SERVICE
			Bind<IRingToneMappingStorageService>()
				.To<RingToneMappingStorageServiceImplementation>()
				.InSingletonScope();

			// CALL REROUTING SERVICE
			Bind<ICallReroutingStorageService>()
				.To<CallReroutingStorageServiceImplementation>()
				.InSingletonScope();

			// JOURNAL VIEW TRACKER SERVICE
			Bind<IJournalViewTrackerService>()
				.To<JournalViewTrackerServiceImplementation>()
				.InSingletonScope();

			// CAMERA DATA STORAGE SERVICE
			Bind<ICameraDataStorageService>()
				.To<CameraDataStorageServiceImplementation>()
				.InSingletonScope();

			// QUEUE TIME SERVICE
			Bind<IQueuedTimeService>()
				.To<QueuedTimeServiceImplementation>()
				.InSingletonScope();

			// JINGLE PLAYBACK SERVICE
			Bind<ISystemJinglePlaybackService>()
				.To<SystemJinglePlaybackServiceImplementation>()
				.InSingletonScope();

			// LOCAL DATABASE SCHEMA UPDATE SERVICE
			Bind<IDatabaseSchemaUpdateService>()
				.To<DatabaseSchemaUpdateServiceImplementation>()
				.InSingletonScope();

			// MISCELLANEOUS
			Bind<AudioDeviceProvider>()
				.ToSelf();

			// The factory extension generates a proxy for this interface. The given instance
			// provider replaces the default one and decides how each factory method's arguments
			// reach the constructor of the object it creates.
			Bind<IBusinessLogicServiceFactory>()
				.ToFactory(() => new TypeMatchingArgumentInheritanceInstanceProvider());
		}
	}
}
