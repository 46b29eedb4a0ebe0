/*
 * Starts assistant calls for a connected AccessUser and logs the server's answer. Dial builds the
 * meta and data parts of an envelope from dynamic objects, tags the request with a new GUID,
 * serializes the envelope and sends it on the container's WebSocket wrapper. Replies come back
 * through the message aggregator. HandleMessage passes those whose command is
 * Client__Assistant_Call to a handler that reads a boolean result and logs it with the reply's
 * Guid.
 */
using System.Dynamic;
using JetBrains.Annotations;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.Logging;
using Newtonsoft.Json.Linq;

namespace Tallavel.Access.DataPlugin.Services.CtiService
{
  internal class CtiService : ServiceBase, ICtiService
  {
    public CtiService([NotNull] JsonService.IJsonService jsonService,
      [NotNull] IWebSocketContainer webSocketContainer,
      [NotNull] IMessageAggregator messageAggregator) : base(webSocketContainer, jsonService)
    {
      Logger.Trace("CtiService starting");
      messageAggregator.Subscribe<CtiServiceMessage>(this);
    }

    public void Dial(ConnectionService.AccessUser accessUser, string numberToDial)
    {
      // When the user is not connected, nothing is sent and the caller gets no error, only a
      // warning in the log.
      if (!accessUser.IsConnected)
      {
        Logger.Warn("AccessUser is not connected, unable to initiate dialing operation.");
        return;
      }

      // The GUID goes into meta and into the trace log, so the reply logged by
      // HandleMessageAssistantCall can be matched to this request.
      var guid = System.Guid.NewGuid().ToString();
      var ws = WebSocketContainer.GetWebSocketWrapper();

      // Because the envelope is built from dynamic objects, these assignments set its field names
      // instead of a typed class.
      dynamic meta = new ExpandoObject();

      meta.session = ws.SessionId;
      meta.guid = guid;
      meta.command = MetaCommand.Client__Assistant_Call;

      dynamic data = new ExpandoObject();

      data.deviceEntityId = accessUser.EntityId;
      data.target = numberToDial;

      var dynamicEnvelope = new DynamicEnvelope
      {
        Meta = meta,
        Data = data,
      };

      Logger.Trace($"Assisstant call to '{numberToDial}' using AccessUser '{accessUser.EntityId}' has guid '{guid}");
      var serializedString = JsonService.Serialize(dynamicEnvelope);

      ws.SendEnvelope(serializedString);
    }

    public override void HandleMessage(BaseServiceMessage message)
    {
      // The cast depends on the subscription delivering only CtiServiceMessage instances.
      if (message.Command == MetaCommand.Client__Assistant_Call)
      {
        HandleMessageAssistantCall((CtiServiceMessage) message);
      }
    }

    protected override void Dispose(bool disposing)
    {
    }

    private void HandleMessageAssistantCall(CtiServiceMessage message)
    {
      bool? assistantCallStae;
      try
      {
        var data = message.JsonContent;
        // A missing or null "data" value counts as false. Any exception while reading it is
        // logged, and the result is also treated as false.
        assistantCallStae = data.Value<bool?>("data") ?? false;
      }
      catch (System.Exception e)
      {
        Logger.Error(e, "Unable to analyze the response of the assitant call command.");
        assistantCallStae = false;
      }

      Logger.Debug("AssistantCall '{0}' was susccessful '{1}'", message.Guid, assistantCallStae);
    }
  }
}
