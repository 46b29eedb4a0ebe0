/*
 * Sends H.264 stream start and stop requests and snapshot requests as JSON envelopes over the
 * access user's websocket, and turns the answers into events. Each request builds a meta part
 * (session id, guid, command) and a data part, serializes them through the JSON service and sends
 * the text. Answers come in as VideoServiceMessage instances through the message aggregator.
 * HandleMessage picks a handler by command; the handler reads the data token as a bool and raises
 * the matching event. The guid ties an answer to its request: start uses the caller's requestId
 * and stop uses the streamId.
 */
using System;
using System.Dynamic;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.JsonService;
using Tallavel.Access.Logging;
using JetBrains.Annotations;
using Newtonsoft.Json.Linq;

namespace Tallavel.Access.DataPlugin.Services.VideoService
{
	internal class VideoService : ServiceBase, IVideoService
	{
		public VideoService([NotNull] IWebSocketContainer webSocketContainer,
		                    [NotNull] IJsonService jsonService,
		                    [NotNull] IMessageAggregator messageAggregator) : base(webSocketContainer, jsonService)
		{
			Logger.Trace("VideoService starting");
			// Subscribing here is what routes VideoServiceMessage answers to HandleMessage, so the
			// events below can fire only for messages aggregated after construction.
			messageAggregator.Subscribe<VideoServiceMessage>(this);
		}

		public event EventHandler<StreamResponseEventArgs> RequestStreamStartAnswered;
		public event EventHandler<StreamResponseEventArgs> RequestStreamStopAnswered;
		public event EventHandler<GenericResultEventArgs<bool>> SnapshotRequestSuccessful;

		/// <summary>
		/// Returns false without sending when the user is offline. True means only that the
		/// envelope was sent; the outcome arrives later through RequestStreamStartAnswered,
		/// carrying requestId as its stream guid.
		/// </summary>
		public bool RequestStreamStart(int systemId, string cameraEntity, Guid requestId, int port)
		{
			var accessUser = WebSocketContainer.GetAccessUser(systemId);
			if (!accessUser.IsConnected)
			{
				Logger.Warn("AccessUser '{0}' is 'Offline'");
				return false;
			}

			var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper(accessUser);

			dynamic metaMessage = new ExpandoObject();
			metaMessage.session	= webSocketWrapper.SessionId;
			metaMessage.guid	   = requestId.ToString();
			metaMessage.command	= MetaCommand.Client__Video_Start_H264;

			dynamic dataMessage = new ExpandoObject();
			dataMessage.camera				= cameraEntity;
			// The stream target is this side's local websocket endpoint address plus the given
			// port, so the stream is sent to this machine.
			dataMessage.recipientIpAddress	= accessUser.LocalEndPoint.Address.ToString();
			dataMessage.recipientPort		= port;

			var envelope = new DynamicEnvelope();
			envelope.Meta = metaMessage;
			envelope.Data = dataMessage;
			var json = JsonService.Serialize(envelope);
			Logger.Debug("RequestStreamStart json: '" + json + "'");

			webSocketWrapper.SendEnvelope(json);
			return true;
		}

		/// <summary>
		/// Unlike start, this has no return value, so an offline user is visible only in the log.
		/// The answer arrives through RequestStreamStopAnswered under streamId.
		/// </summary>
		public void RequestStreamStop(int systemId, string cameraEntity, Guid streamId)
		{
			var accessUser = WebSocketContainer.GetAccessUser(systemId);
			if (!accessUser.IsConnected)
			{
				Logger.Warn("SystemId '{0}' was invalid or the associated AccessUser was 'Offline'");
				return;
			}

			var webSocketWrapper = WebSocketContainer.GetWebSocketWrapper(accessUser);

			dynamic metaMessage = new ExpandoObject();
			metaMessage.session	= webSocketWrapper.SessionId;
			metaMessage.guid	   = streamId.ToString();
			metaMessage.command	= MetaCommand.Client__Video_Stop_H264;

			dynamic dataMessage = new ExpandoObject();
			dataMessage.camera = cameraEntity;

			var envelope = new DynamicEnvelope();
			envelope.Meta = metaMessage;
			envelope.Data = dataMessage;
			var json = JsonService.Serialize(envelope);
			webSocketWrapper.SendEnvelope(json);
		}

		public bool RequestSnapshot(string cameraEntity)
		{
			// Null and empty are both rejected with an exception, while an offline user only
			// yields false.
			if (string.IsNullOrEmpty(cameraEntity))
			{
				Logger.Warn("Target for snapshot must not be empty.");
				throw new ArgumentException("Parameter must not be empty.", "cameraEntity");
			}

			// Uses the parameterless wrapper lookup, so no system id picks the target connection
			// here.
			var webSocketWrapper =  WebSocketContainer.GetWebSocketWrapper();
			if (!webSocketWrapper.AccessUser.IsConnected)
			{
				Logger.Warn(string.Format("AccessUser '{0}' is 'OFFLINE', command not possible.",
					                              webSocketWrapper.AccessUser.Id));
				return false;
			}

			// A new guid is made on each call and is not returned to the caller.
			var guid = Guid.NewGuid();
			dynamic metaMessage = new ExpandoObject();
			metaMessage.session	= webSocketWrapper.SessionId;
			metaMessage.guid	   = guid.ToString();
			metaMessage.command	= MetaCommand.Client__GrabPic;

			dynamic dataMessage = new ExpandoObject();
			dataMessage.cameraEntityId = cameraEntity;

			var envelope = new DynamicEnvelope();
			envelope.Meta = metaMessage;
			envelope.Data = dataMessage;
			var json = JsonService.Serialize(envelope);

			webSocketWrapper.SendEnvelope(json);
			return true;
		}

		/// <summary>
		/// Messages of any other type, and video messages with any other command, are ignored.
		/// </summary>
		public override void HandleMessage(BaseServiceMessage message)
		{
			var videoMessage = message as VideoServiceMessage;
			if (videoMessage == null)
			{
				return;
			}

			if (videoMessage.Command == MetaCommand.Client__Video_Start_H264)
			{
				HandleVideoStartResponse(videoMessage.SystemId, videoMessage.Guid, videoMessage.DataToken);
			}
			else if (videoMessage.Command == MetaCommand.Client__Video_Stop_H264)
			{
				HandleVideoStopResponse(videoMessage.SystemId, videoMessage.Guid, videoMessage.DataToken);
			}
			else if (videoMessage.Command == MetaCommand.Client__GrabPic)
			{
				HandleGrabPicResponse(videoMessage);
			}
		}

		/// <summary>
		/// Empty: nothing is released on dispose.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		}

		#region Event Invoker

		protected virtual void OnRequestStreamStartAnswered([NotNull] StreamResponseEventArgs e)
		{
			// Copying the delegate to a local before the null-conditional invoke means a handler
			// removed between the check and the call cannot cause a null reference.
			EventHandler<StreamResponseEventArgs> handler = RequestStreamStartAnswered;
			Logger.Trace(string.Format("Invoking {0} event, for SystemId '{1}' and guid '{2}' was successful '{3}'.",
				nameof(RequestStreamStartAnswered), e.SystemId, e.StreamGuid, e.Result));
			handler?.Invoke(this, e);
		}

		protected virtual void OnRequestStreamStopAnswered([NotNull] StreamResponseEventArgs e)
		{
			EventHandler<StreamResponseEventArgs> handler = RequestStreamStopAnswered;
			Logger.Trace(string.Format("Invoking {0} event, for SystemId '{1}' and guid '{2}' was successful '{3}'.",
				nameof(RequestStreamStopAnswered), e.SystemId, e.StreamGuid, e.Result));
			handler?.Invoke(this, e);
		}

		protected virtual void OnSnapshotRequestSuccessful(GenericResultEventArgs<bool> e)
		{
			var handler = SnapshotRequestSuccessful;
			Logger.Trace("Invoking 'SnapshotRequestSuccessful', snapshot successful: '" + (e.Value ? "yes" : "no") + "'");
			handler?.Invoke(this, e);
		}

		#endregion

		#region Helpers

		private void HandleVideoStopResponse(int systemId, [NotNull] string messageGuid, JToken messageDataToken)
		{
			Logger.Debug(string.Format("VideoStopResponse received from '{0}' for '{1}'", systemId, messageGuid));
			// Guid.Parse throws FormatException when the message guid is not a valid GUID string.
			// Unlike the start handler, the data token is converted without a null check.
			var guid = System.Guid.Parse(messageGuid);
			var result = JsonService.ToObject<bool>(messageDataToken);

			OnRequestStreamStopAnswered(StreamResponseEventArgs.Create(systemId, guid, result));
		}

		private void HandleVideoStartResponse(int systemId, [NotNull] string messageGuid, JToken messageDataToken)
		{
			Logger.Debug(string.Format("VideoStartResponse received from '{0}' for '{1}'", systemId, messageGuid));
			var guid = System.Guid.Parse(messageGuid);
			// A missing data token is reported as a failed start rather than being converted. For
			// example, an answer with guid set and no data gives Result false.
			var result = false;
			if (messageDataToken != null)
			{
				result = JsonService.ToObject<bool>(messageDataToken);
			}

			OnRequestStreamStartAnswered(StreamResponseEventArgs.Create(systemId, guid, result));
		}

		private void HandleGrabPicResponse(VideoServiceMessage message)
		{
			// The data token is read as a bool, so a JSON true means the picture was grabbed. The
			// event carries no guid, so listeners cannot tell which snapshot request it answers.
			var imageRequestSuccessful = JsonService.ToObject<bool>(message.DataToken);
			Logger.Debug(string.Format("GrabPic response received for '{0}' received, result: '{1}'", message.Guid,
				imageRequestSuccessful));
			OnSnapshotRequestSuccessful(GenericResultEventArgs<bool>.Create(true, imageRequestSuccessful));
		}

		#endregion
	}
}
