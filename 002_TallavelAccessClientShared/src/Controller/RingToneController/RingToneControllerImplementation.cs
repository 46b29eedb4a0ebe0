using System.Linq;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using ILogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.ClientShared.Controller.RingToneController
{
  /// <summary>
  /// Rings while an incoming call rings here. Started when the content page opens (logged on) and
  /// stopped on every other master page. Between the two it follows the call list updates: the
  /// oldest ringing incoming call gets the ring tone the audio replay handler resolves for its
  /// number and call type, looped, until it stops ringing; then the next ringing call, if any,
  /// takes over. Ring tones switched off in the audio settings keep it silent.
  /// </summary>
  internal class RingToneControllerImplementation : LoggingBase, IRingToneController
  {
    private readonly object            gate_ = new object();
    private readonly ISessionContainer sessionContainer_;
    private readonly IMessageManager   messageManager_;
    private          bool              isStarted_;
    private          CallViewModel     ringingCall_;

    public RingToneControllerImplementation(ILogger loggerParam, ISessionContainer sessionContainer, IMessageManager messageManager)
      : base(loggerParam)
    {
      sessionContainer_ = sessionContainer;
      messageManager_   = messageManager;
    }

    /// <summary>
    /// A second Start while started does nothing.
    /// </summary>
    public void Start()
    {
      lock (gate_)
      {
        if (isStarted_)
          return;
        isStarted_ = true;
      }

      messageManager_.Subscribe<CallHandlerCallListUpdatedMessage>(this, OnCallListUpdated);
      UpdateRingTone();
    }

    public void Stop()
    {
      lock (gate_)
      {
        if (!isStarted_)
          return;
        isStarted_ = false;
      }

      messageManager_.Unsubscribe<CallHandlerCallListUpdatedMessage>(this);
      StopRinging();
    }

    private void OnCallListUpdated(CallHandlerCallListUpdatedMessage message)
    {
      UpdateRingTone();
    }

    private void UpdateRingTone()
    {
      var ringingCalls = sessionContainer_.GetCallHandler()?.CurrentCallList
                                          .ToArray()
                                          .Where(call => call.State == CallViewModelState.Ring)
                                          .OrderBy(call => call.TimeStamp)
                                          .ToArray() ?? new CallViewModel[0];

      lock (gate_)
      {
        if (!isStarted_)
          return;

        // The call already ringing keeps its tone while it rings.
        if (ringingCall_ != null && ringingCalls.Contains(ringingCall_))
          return;

        StopRinging();

        var nextRingingCall = ringingCalls.FirstOrDefault();
        if (nextRingingCall == null)
          return;

        ringingCall_ = nextRingingCall;
        if (!sessionContainer_.SharedData.AudioSettings.EnableRingTone)
        {
          Logger.Debug("Ring tone is switched off, call '{0}' rings silently", nextRingingCall.CallNumber);
          return;
        }

        var audioReplayHandler = sessionContainer_.GetAudioReplayHandler();
        var jingle = audioReplayHandler.ResolveJingle(nextRingingCall.CallNumber, nextRingingCall.CallType);
        if (jingle.IsFailure)
        {
          Logger.Warn("No ring tone for call '{0}': {1}", nextRingingCall.CallNumber, jingle.Error);
          return;
        }

        var result = audioReplayHandler.PlayRingToneJingle(jingle.Value, true);
        if (result.IsFailure)
          Logger.Warn("Unable to play the ring tone for call '{0}': {1}", nextRingingCall.CallNumber, result.Error);
      }
    }

    private void StopRinging()
    {
      lock (gate_)
      {
        if (ringingCall_ == null)
          return;
        ringingCall_ = null;
      }

      var result = sessionContainer_.GetAudioReplayHandler().StopRingToneJingle();
      if (result.IsFailure)
        Logger.Warn("Unable to stop the ring tone: {0}", result.Error);
    }
  }
}
