/*
 * Turns state-point subscribe and unsubscribe requests into envelopes sent through the base
 * service, and turns the server's subscription messages back into typed events. Callers add or
 * remove subscriptions either for single user addresses or for the fixed system set. System
 * requests are tagged on their tracking item, so the add and remove response handlers can signal a
 * shared AutoResetEvent that the system methods wait on. Responses are matched to pending requests
 * by the guid in their meta token and removed from SubscriptionTargets once handled. Initial
 * values from add replies and later update pushes are deserialized by address suffix or
 * state-point type and raised through one event per kind.
 */
using System;
using System.Dynamic;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.Entities.Video;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;

namespace Tallavel.Access.DataPlugin.Services.SubscriptionService
{
	/// <summary>
	/// JsonService, SubscriptionTargets and the SendSubscriptionEnvelope overloads that take a
	/// target or a SubscriptionItem are not declared in this class, so they come from
	/// SubscriptionBaseService.
	/// </summary>
	internal class SubscriptionService : SubscriptionBaseService, ISubscriptionService
	{
		#region Events

		/// <summary>
		/// Each event is raised both for the initial value in an add-subscription reply and for
		/// every later update push, through its matching protected On method below.
		/// </summary>
		public event EventHandler<EventArgs<StatePointDto<ServerContactStatus>>> PresenceStatePointChanged;
        public event EventHandler<EventArgs<StatePointDto<ServerCameraStatus>>> CameraStatePointChanged;
		public event EventHandler<EventArgs<StatePointDto<bool>>> DndStatePointChanged;
		public event EventHandler<EventArgs<StatePointDto<string>>> RedirectionStatePointChanged;
		public event EventHandler<EventArgs<StatePointDto<bool>>> SwitchStatePointChanged;
		public event EventHandler<EventArgs<StatePointDto<bool>>> DoorStatePointChanged;
		public event EventHandler<EventArgs<StatePointDto<bool>>> LightStatePointChanged;
        public event EventHandler<EventArgs<StatePointDto<bool>>> DoormaticStatePointChanged;

		#endregion

        /// <summary>
        /// Auto reset event, returned to non-signaled state after a single waiting thread has been released.
        /// Used to wait within the async Task execution until the system subscription response has been received.
        /// </summary>
        private readonly AutoResetEvent systemSubscriptionResetEvent = new AutoResetEvent(false);

        /// <summary>
        /// Set only by Dispose(true), so a repeated call returns early and the reset event is
        /// closed once.
        /// </summary>
        private bool disposed;

		public SubscriptionService([NotNull] IJsonService jsonService, [NotNull] IWebSocketContainer webSocketContainer, [NotNull] IMessageAggregator messageAggregator) : base(webSocketContainer, jsonService)
        {
            Logger.Trace("SubscriptionService starting");
            // Registers this instance with the aggregator as a handler of
            // SubscriptionServiceMessage; the aggregator reference itself is not kept.
            messageAggregator.Subscribe(this as IHandle<SubscriptionServiceMessage>);
        }

        #region ISubscriptionService
        /// <summary>
        /// Because this is async void, the caller cannot await completion or observe exceptions.
        /// The blocking wait runs on a pool task rather than on the caller's thread, and with
        /// useWait true it lasts until a response handler calls Set for a system-tagged item.
        /// </summary>
        public async void AddSystemSubscriptions(bool useWait)
		{
			Logger.Info("Adding system subscriptions");

			await Task.Factory.StartNew(() =>
			{
                // The fixed system set is four AccessUser addresses, sent as one multi-address
                // envelope that is tagged as a system subscription.
                var addresses = new[] {AccessUser.DndAddress, AccessUser.PresenceAddress, AccessUser.RedirAddress, AccessUser.DoormaticAddress};

			    if (useWait)
			    {
                    // Reset before sending, so a signal left by an earlier system reply that
                    // nobody waited for cannot release this wait before its own reply arrives.
                    systemSubscriptionResetEvent.Reset();
                    SendSubscriptionEnvelope(addresses, true, true);
                    systemSubscriptionResetEvent.WaitOne();
			    }
			    else
			    {
                    // Without the wait the task ends right after sending, but the reply still sets
                    // the event, which then stays signalled until the next Reset.
                    SendSubscriptionEnvelope(addresses, true, true);
                }
                
            });
		}

		/// <summary>
		/// Unlike AddSystemSubscriptions, this always waits. HandleRemoveSubscriptionResponse sets
		/// the event as soon as it finds the system-tagged item, before it reads the result.
		/// </summary>
		public async void RemoveSystemSubscriptions()
		{
			await Task.Factory.StartNew(() =>
			{
                var addresses = new[] { AccessUser.DndAddress, AccessUser.PresenceAddress, AccessUser.RedirAddress, AccessUser.DoormaticAddress };
				systemSubscriptionResetEvent.Reset();
				SendSubscriptionEnvelope(addresses, false, true);
				systemSubscriptionResetEvent.WaitOne();
			});
		}

		public void AddStatePointSubscription(AccessUser accessUser, string address)
		{
			// An offline user only gets a warning: nothing is sent and nothing is tracked.
			if (!accessUser.IsConnected)
			{
				Logger.Warn($"Unable to proceed, AccessUser '{accessUser.Id}' is offline.");
				return;
			}
			// A single address goes through the base overload that takes a target and one address.
			// The array overloads go through the private helper instead.
			SendSubscriptionEnvelope(SubscriptionTarget.StatePoint, address, true);
		}

		public void AddStatePointSubscription(AccessUser accessUser, string[] addedAddresses)
		{
			if (!accessUser.IsConnected)
			{
				Logger.Warn($"Unable to proceed, AccessUser '{accessUser.Id}' is offline.");
				return;
			}
			// The private helper builds this envelope with isSystemSubscription left at its
			// default of false.
			SendSubscriptionEnvelope(addedAddresses, true);
		}

		public void RemoveStatePointSubscription(AccessUser accessUser, string address)
		{
			if (!accessUser.IsConnected)
			{
				Logger.Warn($"Unable to proceed, AccessUser '{accessUser.Id}' is offline.");
				return;
			}
			SendSubscriptionEnvelope(SubscriptionTarget.StatePoint, address, false);
		}

		public void RemoveStatePointSubscription(AccessUser accessUser, string[] addressesToDelete)
		{
			if (!accessUser.IsConnected)
			{
				Logger.Warn($"Unable to proceed, AccessUser '{accessUser.Id}' is offline.");
				return;
			}
			SendSubscriptionEnvelope(addressesToDelete, false);
		}

		#endregion

		/// <summary>
		/// Only the first call with disposing true does any work. A call with false leaves the flag
		/// unset and releases nothing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			if (!disposing)
			{
				return;
			}

			disposed = true;

			base.Dispose(true);

			// After this, any later Set or WaitOne on the handle, from a late reply or a system
			// call, throws ObjectDisposedException.
			systemSubscriptionResetEvent.Close();
			systemSubscriptionResetEvent.Dispose();

		}

        #region EventInvoke

        /// <summary>
        /// Each On method copies the delegate into a local first, so a handler removed on another
        /// thread between the null check and the call cannot cause a NullReferenceException. The
        /// call sites pass a DTO where EventArgs is expected, which relies on a conversion to
        /// EventArgs&lt;T&gt;.
        /// </summary>
        protected virtual void OnPresenceStatePointChanged([NotNull] EventArgs<StatePointDto<ServerContactStatus>> e)
        {
            var statePointChanged = PresenceStatePointChanged;

            Logger.Trace($"Invoking {nameof(PresenceStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnDndStatePointChanged([NotNull] EventArgs<StatePointDto<bool>> e)
        {
            var statePointChanged = DndStatePointChanged;

            Logger.Trace($"Invoking {nameof(DndStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnRedirectionStatePointChanged([NotNull] EventArgs<StatePointDto<string>> e)
        {
            var statePointChanged = RedirectionStatePointChanged;

            Logger.Trace($"Invoking {nameof(RedirectionStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnSwitchStatePointChanged([NotNull] EventArgs<StatePointDto<bool>> e)
        {
            var statePointChanged = SwitchStatePointChanged;

            Logger.Trace($"Invoking {nameof(SwitchStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnDoorStatePointChanged([NotNull] EventArgs<StatePointDto<bool>> e)
        {
            var statePointChanged = DoorStatePointChanged;

            Logger.Trace($"Invoking {nameof(DoorStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnCameraStatePointChanged(EventArgs<StatePointDto<ServerCameraStatus>> e)
        {
            var statePointChanged = CameraStatePointChanged;

            Logger.Trace($"Invoking {nameof(CameraStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnLightStatePointChanged([NotNull] EventArgs<StatePointDto<bool>> e)
        {
            var statePointChanged = LightStatePointChanged;

            Logger.Trace($"Invoking {nameof(LightStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        protected virtual void OnDoormaticStatePointChanged(EventArgs<StatePointDto<bool>> e)
        {
            var statePointChanged = DoormaticStatePointChanged;

            Logger.Trace($"Invoking {nameof(DoormaticStatePointChanged)} event, with '{e.Content}'");
            statePointChanged?.Invoke(this, e);
        }

        #endregion

        /// <summary>
        /// Handles server pushes for an existing subscription. Only the StatePoint target is
        /// handled; any other target is logged and then ignored.
        /// </summary>
        protected override void HandleUpdateServiceMessage(SubscriptionServiceMessage message)
		{
			var targetToken = message.JObject["data"]["target"];
			var target = JsonService.ToObject<SubscriptionTarget>(targetToken);

			Logger.Info($"'{target}' subscription update received.");
			switch (target)
			{
				case SubscriptionTarget.StatePoint:
					var addressToken = message.JObject["data"]["address"];
					var address = JsonService.ToObject<string>(addressToken);
					var dataToken = message.JObject["data"];
					// The kind is chosen by the address suffix, compared case-insensitively. For
					// example, 'unit/DOOR' raises DoorStatePointChanged, while 'unit/doormatic'
					// does not end in '/door' and reaches the doormatic branch.
					if (address.EndsWith("/presence", StringComparison.InvariantCultureIgnoreCase))
					{
						var presenceStatePoint = JsonService.ToObject<StatePointDto<ServerContactStatus>>(dataToken);
						// SystemId comes from the message and StatePointType from the matched
						// suffix, and both overwrite whatever the payload held before the event is
						// raised.
						presenceStatePoint.SystemId = message.SystemId;
					    presenceStatePoint.StatePointType = StatePointType.Presence;
						OnPresenceStatePointChanged(presenceStatePoint);
					}
					else if (address.EndsWith("/door", StringComparison.InvariantCultureIgnoreCase))
					{
						var doorStatePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
						doorStatePoint.SystemId = message.SystemId;
					    doorStatePoint.StatePointType = StatePointType.Door;
						OnDoorStatePointChanged(doorStatePoint);
					}
					else if (address.EndsWith("/light", StringComparison.InvariantCultureIgnoreCase))
					{
						var lightStatePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
						lightStatePoint.SystemId = message.SystemId;
					    lightStatePoint.StatePointType = StatePointType.Light;
						OnLightStatePointChanged(lightStatePoint);
					}
					else if (address.EndsWith("/dnd", StringComparison.InvariantCultureIgnoreCase))
					{
						var dndStatePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
						dndStatePoint.SystemId = message.SystemId;
						dndStatePoint.StatePointType = StatePointType.Dnd;
						OnDndStatePointChanged(dndStatePoint);
					}
				    else if (address.EndsWith("/doormatic", StringComparison.InvariantCultureIgnoreCase))
				    {
				        var statePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
				        statePoint.SystemId = message.SystemId;
				        statePoint.StatePointType = StatePointType.Dnd;
				        OnDoormaticStatePointChanged(statePoint);
				    }
					else if (address.EndsWith("/redir", StringComparison.InvariantCultureIgnoreCase))
					{
						var redirStatePoint = JsonService.ToObject<StatePointDto<string>>(dataToken);
						redirStatePoint.SystemId = message.SystemId;
					    redirStatePoint.StatePointType = StatePointType.Redir;
						OnRedirectionStatePointChanged(redirStatePoint);
					}
					else if (address.EndsWith("/camera", StringComparison.InvariantCultureIgnoreCase))
					{
                        var cameraStatePoint = JsonService.ToObject<StatePointDto<ServerCameraStatus>>(dataToken);
                        cameraStatePoint.SystemId = message.SystemId;
					    cameraStatePoint.StatePointType = StatePointType.Camera;
						OnCameraStatePointChanged(cameraStatePoint);
					}
					else
					{
						// Any address without a listed suffix is read as a boolean and raised as
						// SwitchStatePointChanged with type Bool.
						var switchStatePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
						switchStatePoint.SystemId = message.SystemId;
					    switchStatePoint.StatePointType = StatePointType.Bool;
						OnSwitchStatePointChanged(switchStatePoint);
					}

					break;
			}
		}

		/// <summary>
		/// Handles the reply to an unsubscribe request, matched to its pending item by the guid in
		/// the meta token.
		/// </summary>
		protected override void HandleRemoveSubscriptionResponse(SubscriptionServiceMessage message)
		{
			var dataToken = message.DataToken;
			var metaToken = message.MetaToken;

			var guid = JsonService.ToObject<string>(metaToken["guid"]);

			// A reply whose guid is not in SubscriptionTargets, including a second reply for an
			// already handled guid, is dropped without signalling the reset event.
			var isSubscriptionKnown = SubscriptionTargets.ContainsKey(guid);

			if (!isSubscriptionKnown)
			{
				return;
			}

			SubscriptionItem subscriptionTarget;
			SubscriptionTargets.TryRemove(guid, out subscriptionTarget);

			var unsubcribtionSuccessful = false;

			// The signal comes before the result is parsed, so RemoveSystemSubscriptions returns
			// whether or not the server reported success.
			if (subscriptionTarget.IsSystemSubscription)
			{
				// set the reset event state to signaled, so the waiting task can be released.
				systemSubscriptionResetEvent.Set();
			}

			try
			{
				// The data token holds the success flag. A JsonReaderException is written to the
				// console and leaves the flag false, so the reply is logged as a failed
				// unsubscribe.
				unsubcribtionSuccessful = JsonService.ToObject<bool>(dataToken);
			}
			catch (Newtonsoft.Json.JsonReaderException e)
			{
				Console.WriteLine(e);
			}


			if (!unsubcribtionSuccessful)
			{
				Logger.Warn("Unsubscribe failed");
			}
		}

		/// <summary>
		/// Handles the reply to a subscribe request. Its data carries the current values, which are
		/// raised as change events so listeners start from the present state.
		/// </summary>
		protected override void HandleAddSubscriptionResponse(SubscriptionServiceMessage message)
		{
			var dataToken = message.DataToken;
			var metaToken = message.MetaToken;

			var guid = JsonService.ToObject<string>(metaToken["guid"]);

			var isSubscriptionKnown = SubscriptionTargets.ContainsKey(guid);
			if (!isSubscriptionKnown) return;

			SubscriptionItem subscriptionTarget;
			SubscriptionTargets.TryRemove(guid, out subscriptionTarget);

			var target = subscriptionTarget.Target;

			switch (target)
			{
				case SubscriptionTarget.StatePoint:

					// For a multi subscription, data.address is an object with one property per
					// address. Each property's value has its own type field and is evaluated
					// separately.
					if(subscriptionTarget.IsMultiSubscription)
					{
						foreach (JProperty addressProperty in dataToken["address"])
						{
							var typeToken = addressProperty.Value["type"];
							var statePointType = JsonService.ToObject<StatePointType>(typeToken);
							EvaluateStatepointContent(message.SystemId, statePointType, addressProperty.Value);
						}          
					}
					else
					{
						// A single reply is first read as the base DTO only to learn its
						// StatePointType. EvaluateStatepointContent then builds the typed DTO
						// again from the same token.
						var statePoint = JsonService.ToObject<StatePointBaseDto>(dataToken);
						statePoint.SystemId = message.SystemId;
						EvaluateStatepointContent(message.SystemId, statePoint.StatePointType, dataToken);
					}
                    
					break;
			}

			// The signal comes only after the initial-value events are raised, so a waiting
			// AddSystemSubscriptions task resumes after listeners have seen those values.
			if (subscriptionTarget.IsSystemSubscription)
			{
				// set the reset event state to signaled, so the waiting task can be released.
				systemSubscriptionResetEvent.Set();
			}
		}

		/// <summary>
		/// The envelope's target is the enum name in upper case, 'STATEPOINT', and its address is
		/// the array exactly as given.
		/// </summary>
		private void SendSubscriptionEnvelope([NotNull] string[] addresses, bool subscribe,
			bool isSystemSubscription = false)
		{
			dynamic subscriptionEnvelope = new ExpandoObject();

			subscriptionEnvelope.target = SubscriptionTarget.StatePoint.ToString().ToUpperInvariant();
			subscriptionEnvelope.address = addresses;

			// The response handlers later find this item in SubscriptionTargets and read its
			// Target and IsSystemSubscription, and for add replies its IsMultiSubscription.
			var subscriptionTarget = new SubscriptionItem(SubscriptionTarget.StatePoint, addresses) { IsSystemSubscription = isSystemSubscription };

			SendSubscriptionEnvelope(subscriptionEnvelope, subscribe, subscriptionTarget);
		}

		/// <summary>
		/// Presence, Redir and Camera are chosen by the type passed in. Any other type is read as a
		/// boolean and classified again from its address through ToStatePointType.
		/// </summary>
		private void EvaluateStatepointContent(int systemId, StatePointType statePointType, JToken dataToken)
		{
			switch (statePointType)
			{
				case StatePointType.Presence:
					Logger.Trace("Presence state point data received.");
					var presenceStatePoint = JsonService.ToObject<StatePointDto<ServerContactStatus>>(dataToken);
					// The presence branch keeps whatever StatePointType the payload carried, while
					// the other branches overwrite it.
					presenceStatePoint.SystemId = systemId;
					OnPresenceStatePointChanged(presenceStatePoint);
					break;
				case StatePointType.Redir:
					Logger.Trace("Redirection state point data received.");
					var redirStatePoint = JsonService.ToObject<StatePointDto<string>>(dataToken);
					redirStatePoint.StatePointType = redirStatePoint.Address.ToStatePointType();
					redirStatePoint.SystemId = systemId;
					OnRedirectionStatePointChanged(redirStatePoint);
					break;
				case StatePointType.Camera:
					Logger.Trace("Camera state point data received.");
					var cameraStatePoint = JsonService.ToObject<StatePointDto<ServerCameraStatus>>(dataToken);
					cameraStatePoint.StatePointType = StatePointType.Camera;
					cameraStatePoint.SystemId = systemId;
					OnCameraStatePointChanged(cameraStatePoint);
					break;
				default:
					var statePoint = JsonService.ToObject<StatePointDto<bool>>(dataToken);
					// The inner switch uses the type derived from the address, not the
					// statePointType argument. A derived type other than Dnd, Door, Light or Bool
					// raises no event.
					statePoint.StatePointType = statePoint.Address.ToStatePointType();
					statePoint.SystemId = systemId;

					switch (statePoint.StatePointType)
					{
						case StatePointType.Dnd:
							Logger.Trace("DND state point data received.");
							OnDndStatePointChanged(statePoint);
							break;
						case StatePointType.Door:
							Logger.Trace("Opener state point data received.");
							OnDoorStatePointChanged(statePoint);
							break;
						case StatePointType.Light:
							Logger.Trace("Light state point data received.");
							OnLightStatePointChanged(statePoint);
							break;
						case StatePointType.Bool:
							Logger.Trace("Boolean state point data received.");
							OnSwitchStatePointChanged(statePoint);
							break;
					}
					break;
			}
		}
	}

	/// <summary>
	/// Immutable event args carrying a SystemSubscriptionState; Create is a static shorthand for
	/// the constructor.
	/// </summary>
	public class SystemSubscriptionChangedEventArgs : EventArgs
    {
        public SystemSubscriptionChangedEventArgs(SystemSubscriptionState state)
        {
            State = state;
        }

        public SystemSubscriptionState State { get; }

        public static SystemSubscriptionChangedEventArgs Create(SystemSubscriptionState state)
        {
            return new SystemSubscriptionChangedEventArgs(state);
        }
    }
}
