using Ninject.Extensions.Logging;
using Tallavel.Access.WebSocketModule.Protocol;
using Tallavel.Access.WebSocketModule.Protocol.Payload;
using Tallavel.Access.WebSocketModule.Scaffolding;
using Tallavel.Access.WebSocketModule.Scaffolding.Services.EnvelopeService;
using Tallavel.Access.WebSocketModule.Services.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tallavel.Access.WebSocketModule.Services.VCardService
{
	/// <summary>
	/// VCardService Implementation
	/// </summary>
	internal sealed class VCardServiceImplementation : BaseServiceImplementation, IVCardService
	{
		/// <summary>
		/// constructor
		/// </summary>
		public VCardServiceImplementation(ILogger loggerParam, ClientInfo clientInfo, WebSocketConnection webSocketConnection, IEnvelopeService envelopeServiceParam)
			: base(loggerParam, clientInfo, webSocketConnection, envelopeServiceParam)
		{
			//register for incoming updated contact list
			PermanentCallback updatedContactList = new PermanentCallback(WebSocketClientCommand.ClientUpdated, HandleReceivedClientUpdatedCommand)
			{
				CallbackDetails = { Target = SubscriptionTargets.ContactList }
			};
			// Both registrations route to the same handler, which tells contact-list updates and
			// presence updates apart only by the payload shape it can cast to.
			WebSocketConnection.RegisterCallback(updatedContactList);

			//register for incoming presence updated
			PermanentCallback updatedPresence = new PermanentCallback(WebSocketClientCommand.ClientUpdated, HandleReceivedClientUpdatedCommand)
			{
				CallbackDetails = { Target = SubscriptionTargets.StatePoint, StatePointType = StatePointType.Presence }
			};
			WebSocketConnection.RegisterCallback(updatedPresence);
		}

		/// <summary>
		/// eventhandler for IVCardList
		/// </summary>
		public event EventHandler<ItemListRetrievedEventArgs<VCard>> VCardListUpdatedReceived;

		/// <summary>
		/// eventhandler for VCardStatus list
		/// </summary>
		public event EventHandler<ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>>> StatePointUpdatesReceived;

		/// <summary>
		/// eventhandler for requestresponse
		/// </summary>
		public event EventHandler<RequestResponseEventArgs> VCardOperationCompleted;

		/// <summary>
		/// eventhandler for requestresponse
		/// </summary>
		public event EventHandler<RequestResponseEventArgs> SubscribeRequestResponseReceived;

		/// <summary>
		/// Subscribes for changes of vCard list
		/// </summary>
		/// <returns>message id to identify response</returns>
		public Guid SubscribeVCardList()
		{
			// The returned id is the one carried by the matching SubscribeRequestResponseReceived
			// event and the first VCardListUpdatedReceived event, so callers can pair them.
			return VCardListSubscriptionOperation(WebSocketClientCommand.ClientSubscribe);
		}

		/// <summary>
		/// Unsubscribes for changes of vCard list
		/// </summary>
		/// <returns>message id to identify response</returns>
		public Guid UnsubscribeVCardList()
		{
			return VCardListSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe);
		}

		/// <summary>
		/// Create a new <see cref="VCard"/> in VCardList.
		/// </summary>
		/// <param name="vCard">The <see cref="VCard"/>.</param>
		/// <returns>The Id of the clientrequest</returns>
		public Guid CreateVCard(VCard vCard)
		{
			// Create, modify and delete send the same record fields; only the command tells the
			// controller which operation to apply.
			return AddDeleteUpdateContactOperation(WebSocketClientCommand.ContactAddRecord, vCard);
		}

		/// <summary>
		/// Modify an existing <see cref="VCard"/> in VCardList.
		/// </summary>
		/// <param name="vCard">The <see cref="VCard"/>.</param>
		/// <returns>The Id of the clientrequest</returns>
		public Guid ModifyVCard(VCard vCard)
		{
			return AddDeleteUpdateContactOperation(WebSocketClientCommand.ContactUpdateRecord, vCard);
		}

		/// <summary>
		/// Delete an existing <see cref="VCard"/> in VCardList.
		/// </summary>
		/// <param name="vCard">The <see cref="VCard"/>.</param>
		/// <returns>The Id of the clientrequest</returns>
		public Guid DeleteVCard(VCard vCard)
		{
			return AddDeleteUpdateContactOperation(WebSocketClientCommand.ContactDeleteRecord, vCard);
		}

		/// <summary>
		/// Subscribes for changes of presence (VCardStatus)
		/// </summary>
		/// <returns>message id to identify response</returns>
		public Guid SubscribePresenceStatus(IReadOnlyCollection<string> statePointAddresses)
		{
			// statePointAddresses must not be null, because ToArray throws on null; an empty
			// collection is sent as an empty address array.
			return PresenceStatePointsSubscriptionOperation(WebSocketClientCommand.ClientSubscribe, statePointAddresses);
		}

		/// <summary>
		/// Unsubscribes for changes of presence (VCardStatus)
		/// </summary>
		/// <returns>message id to identify response</returns>
		public Guid UnsubscribePresenceStatus(IReadOnlyCollection<string> statePointAddresses)
		{
			return PresenceStatePointsSubscriptionOperation(WebSocketClientCommand.ClientUnsubscribe, statePointAddresses);
		}

		/// <summary>
		/// Each raise helper reads its event once through ?., so having no subscribers does nothing
		/// and a handler removed concurrently cannot cause a null dereference.
		/// </summary>
		private void OnVCardListUpdatedReceived(ItemListRetrievedEventArgs<VCard> e)
		{
			VCardListUpdatedReceived?.Invoke(this, e);
		}

		private void OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>> e)
		{
			StatePointUpdatesReceived?.Invoke(this, e);
		}

		private void OnVCardOperationCompleted(RequestResponseEventArgs e)
		{
			VCardOperationCompleted?.Invoke(this, e);
		}

		private void OnSubscribeRequestResponseReceived(RequestResponseEventArgs e)
		{
			SubscribeRequestResponseReceived?.Invoke(this, e);
		}

		/// <summary>
		/// Subscribe and unsubscribe build an identical envelope; only the handler chosen for the
		/// reply differs.
		/// </summary>
		private Guid VCardListSubscriptionOperation(WebSocketClientCommand command)
		{
			//create envelope
			Envelope<ClientSubscribePayload<string>> envelope = EnvelopeService.CreateEnvelope<ClientSubscribePayload<string>>(command, ClientInfo.SessionId, out Guid messageId);
			envelope.Meta.Language = ClientInfo.Language;

			//fill request data
			envelope.Data.Target = SubscriptionTargets.ContactList;
			// The subscription is addressed to this client's own entity, so it is that entity's
			// contact list that is followed.
			envelope.Data.Address = ClientInfo.EntityId;

			//send request
			if (command == WebSocketClientCommand.ClientSubscribe)
			{
				SendEnvelope(envelope, HandleReceivedClientSubscribeVCardListCommand);
			}
			else
			{
				SendEnvelope(envelope, HandleReceivedClientUnsubscribeCommand);
			}

			return messageId;
		}

		private Guid AddDeleteUpdateContactOperation(WebSocketClientCommand command, VCard vCard)
		{
			//create envelope
			Envelope<ContactAddUpdateDeleteRecordPayload> envelope = EnvelopeService.CreateEnvelope<ContactAddUpdateDeleteRecordPayload>(command, ClientInfo.SessionId, out Guid messageId);
			envelope.Meta.Language = ClientInfo.Language;

			//fill request data
			envelope.Data.InquirerEntityId = ClientInfo.EntityId;
			// Guid.Parse throws if the address is null or not a GUID, and that happens before
			// SendEnvelope, so nothing is sent. A null vCard fails here too.
			envelope.Data.Record.Address = Guid.Parse(vCard.Address);
			envelope.Data.Record.DisplayName = vCard.DisplayName;
			envelope.Data.Record.Comment = vCard.Comment;
			envelope.Data.Record.CallNumber = vCard.CallNumber;

			//send request
			SendEnvelope(envelope, HandleReceivedContactAddUpdateDeleteRecordCommand);

			return messageId;
		}

		/// <summary>
		/// Subscribing and unsubscribing presence use the same payload, with every address in one
		/// request.
		/// </summary>
		private Guid PresenceStatePointsSubscriptionOperation(WebSocketClientCommand command, IReadOnlyCollection<string> presenceAddresses)
		{
			//create envelope
			Envelope<ClientSubscribeStatePointPayload> envelope = EnvelopeService.CreateEnvelope<ClientSubscribeStatePointPayload>(command, ClientInfo.SessionId, out Guid messageId);
			envelope.Meta.Language = ClientInfo.Language;

			//fill request data
			envelope.Data.Target = SubscriptionTargets.StatePoint;
			envelope.Data.Address = presenceAddresses.ToArray();
			envelope.Data.StatePointType = StatePointType.Presence;

			//send request
			if (command == WebSocketClientCommand.ClientSubscribe)
			{
				SendEnvelope(envelope, HandleReceivedClientSubscribeStatePointCommand);
			}
			else
			{
				SendEnvelope(envelope, HandleReceivedClientUnsubscribeCommand);
			}

			return messageId;
		}

		/// <summary>
		/// On a transport failure or an unexpected payload shape, only an error response is raised
		/// and no list event follows.
		/// </summary>
		private void HandleReceivedClientSubscribeVCardListCommand(Envelope envelope, bool hasFailed)
		{
			//check if received data is valid
			if (hasFailed || !envelope.CastToEnvelope<ClientSubscribeTablePayload<VCard>>(out Envelope<ClientSubscribeTablePayload<VCard>> receivedData))
			{
				OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
				return;
			}

			//send response for subscribe request
			OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, false));

			// A missing list is replaced by an empty array, so subscribers always receive a
			// non-null collection.
			if (receivedData.Data.Value == null)
			{
				receivedData.Data.Value = Array.Empty<VCard>();
			}

			//send event for VCardList updated
			OnVCardListUpdatedReceived(ItemListRetrievedEventArgs<VCard>.Create(envelope.Meta.Guid, receivedData.Data.Value));
		}

		/// <summary>
		/// The subscribe reply carries the current presence values, which are passed on as one
		/// batch together with the request id.
		/// </summary>
		private void HandleReceivedClientSubscribeStatePointCommand(Envelope envelope, bool hasFailed)
		{
			//check if received data is valid
			if (hasFailed || !envelope.CastToEnvelope<ClientSubscribeStatePointPayload<StatePointUpdate<VCardStatus>>>(out Envelope<ClientSubscribeStatePointPayload<StatePointUpdate<VCardStatus>>> receivedData))
			{
				OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
				return;
			}

			//send response for subscribe request
			OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, false));

			//send event for VCardStatusList updated
			OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>>.Create(envelope.Meta.Guid, false, receivedData.Data.Address.Values));
		}

		/// <summary>
		/// Presence and contact-list unsubscribes both end here, so both report through
		/// SubscribeRequestResponseReceived.
		/// </summary>
		private void HandleReceivedClientUnsubscribeCommand(Envelope envelope, bool hasFailed)
		{
			//check if received data is valid
			if (hasFailed || !envelope.CastToEnvelope<bool>(out Envelope<bool> receivedData))
			{
				OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
				return;
			}

			//send response for subscribe request
			OnSubscribeRequestResponseReceived(RequestResponseEventArgs.Create(envelope.Meta.Guid, !receivedData.Data));
		}

		/// <summary>
		/// The presence shape is tried before the contact-list shape. Reordering the casts changes
		/// which event an envelope that fits both would raise.
		/// </summary>
		private void HandleReceivedClientUpdatedCommand(Envelope envelope, bool hasFailed)
		{
			Envelope<ClientUpdatePayload<VCardStatus>> receivedStatusListUpdatedData = null;
			Envelope<ClientUpdatedListPayload<VCard>> receivedVCardListUpdatedData = null;

			if (!envelope.CastToEnvelope(out receivedStatusListUpdatedData))
			{
				if (!envelope.CastToEnvelope(out receivedVCardListUpdatedData))
				{
					// An envelope that matches neither shape is dropped without raising any event.
					return;
				}

				//send event for VCardList updated
				OnVCardListUpdatedReceived(ItemListRetrievedEventArgs<VCard>.Create(envelope.Meta.Guid, receivedVCardListUpdatedData.Data.Value));
				return;
			}

			//send event for VCardStatusList updated
			OnStatePointUpdatesReceived(ListUpdateReceivedEventArgs<StatePointUpdate<VCardStatus>>.Create(new[] { new StatePointUpdate<VCardStatus>(receivedStatusListUpdatedData.Data.Address, receivedStatusListUpdatedData.Data.Value) }));
		}

		private void HandleReceivedContactAddUpdateDeleteRecordCommand(Envelope envelope, bool hasFailed)
		{
			//check if received data is valid
			if (hasFailed || !envelope.CastToEnvelope<bool>(out Envelope<bool> receivedData))
			{
				OnVCardOperationCompleted(RequestResponseEventArgs.Create(envelope.Meta.Guid, true));
				return;
			}

			// The controller replies true on success, and the second argument marks failure, so
			// the value is negated.
			OnVCardOperationCompleted(RequestResponseEventArgs.Create(envelope.Meta.Guid, !receivedData.Data));
		}
	}
}
