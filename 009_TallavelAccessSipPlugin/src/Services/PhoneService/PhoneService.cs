using JetBrains.Annotations;
using System;
using System.Linq;
using Tallavel.Access.Logging;
using Tallavel.Access.SipPlugin.Entities;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.EventAggregator;
using Tallavel.Access.SipPlugin.PortSip;
using Tallavel.Access.SipPlugin.Services.RegistrationService;

namespace Tallavel.Access.SipPlugin.Services.PhoneService
{
  /// <summary>
  /// Single entry point for call control across every wrapper in the container. Each per-call
  /// operation finds the wrapper by the call's AccountId. If that wrapper is missing or not
  /// connected, the operation only logs and returns.
  /// </summary>
  internal class PhoneService : IPhoneService, ISubscriber<PhoneServiceMessage>
  {
    /// <summary>
    /// Object to track down logs by class.
    /// </summary>
    private static readonly ILog logger = LogProvider.GetCurrentClassLogger();

    /// <summary>
    /// The <see cref="PortSipContainer"/> to access the <see cref="PortSipWrapper"/>
    /// </summary>
    private readonly PortSipContainer container;

    /// <summary>
    /// Public constructor, make sure to initialize.
    /// </summary>
    public PhoneService([NotNull] PortSipContainer container, [NotNull] IMessageAggregator messageAggregator)
    {
      this.container = container;
      // The store keeps this instance only as a weak reference, so messages stop arriving once
      // nothing else holds the service.
      messageAggregator.Subscribe(this);
    }

    /// <summary>
    /// Subscribe to get notified when a call changes.
    /// </summary>
    public event EventHandler<CallChangedEventArgs> CallChanged;

    /// <summary>
    /// Subscribe to get nofitified when a call fails.
    /// </summary>
    public event EventHandler<CallFailedEventArgs> CallFailed;

    /// <summary>
    /// Retrieves all current <see cref="SipCall"/>s of every created <see cref="PortSipWrapper"/>.
    /// </summary>
    public SipCall[] CurrentCalls => container.PortSipDictionary.Values.SelectMany(cs => cs.CallSessions.Where(t => t.Call != null)).Select(ds => ds.Call).ToArray();

    /// <summary>
    /// Retrives all <see cref="SipAccount"/>s of every created <see cref="PortSipWrapper"/>.
    /// </summary>
    public System.Collections.Generic.IEnumerable<SipAccount> CurrentSipUsers => container.PortSipDictionary.Keys.ToArray();

    /// <summary>
    /// Retrives a <see cref="SipCall"/> object with the relevant infos and ask for a dial with PortSip.
    /// </summary>
    /// <param name="sipAccount">The line to use.</param>
    /// <param name="number">Number to dial.</param>
    public SipCall Dial(SipAccount sipAccount, string number)
    {
      // A disconnected line yields null without logging, so callers must treat null as "no call
      // placed".
      if (!sipAccount.IsConnected)
      {
        return null;
      }

      // Only one call across all lines may be Online at a time; held or ringing calls on any line
      // do not block a new dial.
      if (container.PortSipDictionary.Values.Any(x =>
        x.CallSessions.Any(y => y.Call != null && y.Call.State == CallState.Online)))
      {
        logger.Debug("Other call in other wrapper is online, only one online call allowed.");
        return null;
      }

      // The plain lookup is used because the connection was already checked on the passed account
      // rather than on the wrapper's own account.
      if (!this.TryGetWrapper(out PortSipWrapper wrapper, sipAccount.Id))
      {
        return null;
      }

      // The call set by the wrapper is returned whatever the result, so a non-null return does not
      // by itself mean the dial succeeded.
      PortSipSdkError result = wrapper.Dial(number, out SipCall call);
      if (result != PortSipSdkError.SUCCESS)
      {
        logger.Error("Unable to initiate a call to '{0}'. Reason: '{1}'", number, result);
      }

      return call;
    }

    /// <summary>
    /// Utility to end a call.
    /// </summary>
    /// <param name="sipCall">Call to hangup.</param>
    public void HangupCall(SipCall sipCall)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      // The flag is copied from the tracked session so the Removed event carries IsDoorcall even
      // when the caller's object lacks it.
      CallSession session = wrapper.GetSessionForSessionId(sipCall.SessionId);

      if (session != null)
      {
        sipCall.IsDoorcall = session.Call.IsDoorcall;
      }

      wrapper.HangupCall(sipCall);

      logger.Debug("Call '{0}' has been closed.", sipCall.CallId, sipCall.CallNumber);

      // Removed is raised whenever the wrapper was found, since the hangup result is not checked.
      this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(sipCall, CallChange.Removed));
    }

    /// <summary>
    /// Accepts a call.
    /// </summary>
    /// <param name="sipCall">The call to accept</param>
    public void Accept(SipCall sipCall)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      PortSipSdkError error = wrapper.AcceptCall(sipCall);
      if (error == PortSipSdkError.SUCCESS)
      {
        logger.Debug("Call '{0}' from '{1}' has been accepted.", sipCall.CallId, sipCall.CallNumber);
      }
      else
      {
        logger.Error("Unable to accept the call {0}, because '{1}'", sipCall, error);
        // A failed accept is reported as Removed so listeners drop the call; a successful accept
        // raises no event here.
        this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(sipCall, CallChange.Removed));
      }
    }

    /// <summary>
    /// Reject an incoming call.
    /// </summary>
    /// <param name="sipCall">The call to reject</param>
    public void Reject(SipCall sipCall)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      PortSipSdkError error = wrapper.RejectCall(sipCall);
      if (error == PortSipSdkError.SUCCESS)
      {
        logger.Debug("Call '{0}' from '{1}' has been rejected.", sipCall.CallId, sipCall.CallNumber);
      }

      // Removed is raised whether or not the reject succeeded.
      this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(sipCall, CallChange.Removed));
    }

    /// <summary>
    /// Puts a call on hold.
    /// </summary>
    /// <param name="sipCall">The call to hold.</param>
    public void Hold(SipCall sipCall)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      PortSipSdkError result = wrapper.HoldCall(sipCall);
      if (result != PortSipSdkError.SUCCESS)
      {
        logger.Error("Unable to activate hold on call '{0}', because '{1}'", sipCall, result);
        return;
      }

      logger.Debug("Call '{0}' has been held.", sipCall.CallId, sipCall.CallNumber);
      // The event carries the wrapper's own session call, not the passed object, so listeners see
      // the state the wrapper now holds. If the session is gone, no event is raised.
      if (wrapper.TryGetCallSession(out CallSession callSession, sipCall.SessionId))
      {
        this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(callSession.Call, CallChange.Updated));
      }
    }

    /// <summary>
    /// Removes a call from hold and establish the connection.
    /// </summary>
    /// <param name="sipCall">Call to restart.</param>
    public void Reactivate(SipCall sipCall)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      PortSipSdkError result = wrapper.ActivateCall(sipCall);
      if (result != PortSipSdkError.SUCCESS)
      {
        logger.Error("ActivateCall for call '{0}' returned '{1}'", sipCall, result);
        return;
      }

      logger.Debug("Call '{0}' has been reactivated.", sipCall.CallId, sipCall.CallNumber);

      // As with Hold, the event uses the wrapper's session call and is skipped when the session no
      // longer exists.
      if (wrapper.TryGetCallSession(out CallSession callSession, sipCall.SessionId))
      {
        this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(callSession.Call, CallChange.Updated));
      }
    }

    /// <summary>
    /// Deflects an incoming call to a different number.
    /// </summary>
    /// <param name="sipCall">The incoming call to deflect.</param>
    /// <param name="number">The number to deflect to.</param>
    public void DeflectCall(SipCall sipCall, string number)
    {
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      PortSipSdkError result = wrapper.DeflectCall(sipCall, number);
      if (result != PortSipSdkError.SUCCESS)
      {
        logger.Warn("Could not deflect call '{0}' to '{1}' because '{2}'", sipCall.CallId, number, result);
        return;
      }

      // Only a successful deflect removes the call; on failure it stays listed.
      this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(sipCall, CallChange.Removed));
    }

    /// <summary>
    /// Refers a call to a different .
    /// <para>The first parameter must be a held call.</para>
    /// </summary>
    /// <param name="sourceCall">A held call.</param>
    /// <param name="targetCall">Call to get merged into.</param>
    public void ReferCall(SipCall sourceCall, SipCall targetCall)
    {
      // Either argument may be the held call. If neither is on hold, targetCall is treated as the
      // held one, and only the held call's line is checked for being online.
      SipCall heldCall = sourceCall.State == CallState.Hold ? sourceCall : targetCall;
      SipCall otherCall = sourceCall.State == CallState.Hold ? targetCall : sourceCall;

      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, heldCall.AccountId))
      {
        return;
      }

      PortSipSdkError result = wrapper.ReferCall(heldCall, otherCall);
      if (result != PortSipSdkError.SUCCESS)
      {
        // No CallChanged event is raised here on either outcome.
        logger.Warn("Could not refer call '{0}' to '{1}' because '{2}'", heldCall, otherCall, result);
      }
    }

    /// <summary>
    /// Refers a call unattended to a number.
    /// </summary>
    /// <param name="sourceCall">A held call.</param>
    /// <param name="targetNumber">Number to refer to.</param>
    public void ReferCallUnattended(SipCall sourceCall, string targetNumber)
    {
      // Null or empty targets stop before any wrapper lookup.
      if (string.IsNullOrEmpty(targetNumber))
      {
        logger.Warn("Unattended refer target was empty.");
        return;
      }

      // Held and online calls can be referred; ringing or any other state is refused.
      if (sourceCall.State != CallState.Hold && sourceCall.State != CallState.Online)
      {
        logger.Warn("Parameter 'sourceCall' was not in the correct state.");
        return;
      }

      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sourceCall.AccountId))
      {
        return;
      }

      PortSipSdkError result = wrapper.ReferCallUnattended(sourceCall, targetNumber);
      if (result != PortSipSdkError.SUCCESS)
      {
        logger.Warn("Could not refer call '{0}' to '{1}' because '{2}'", sourceCall, targetNumber, result);
      }
    }

    /// <summary>
    /// Mute microphone or speakers
    /// </summary>
    /// <param name="sipCall">Targeted call.</param>
    /// <param name="muteMicrophone">Mute the microphone</param>
    /// <param name="muteSpeakers">Mute the speakers</param>
    public void MuteCall(SipCall sipCall, bool muteMicrophone, bool muteSpeakers)
    {
      // only need to mute on the selected wrapper
      if (!this.TryGetOnlineWrapper(out PortSipWrapper wrapper, sipCall.AccountId))
      {
        return;
      }

      wrapper.MuteCall(sipCall, muteMicrophone, muteSpeakers);
    }

    /// <summary>
    /// Sends DTMF to current call
    /// </summary>
    /// <param name="sipCall">Targeted call</param>
    public void SendDtmf(SipCall sipCall)
    {
      var callSession = this.container.PortSipDictionary.Values.SelectMany(cs => cs.CallSessions.Where(t => t.Call != null)).ToArray();
    }

    /// <summary>
    /// Handles a message from <see cref="IMessageAggregator"/>
    /// </summary>
    /// <param name="message">Message posted by another participant.</param>
    public void HandleMessage(PhoneServiceMessage message)
    {
      // Added and Removed pass through unchanged, and every other CallChange value is reported as
      // Updated. Handlers run on the aggregator's task, so these events fire off the publisher's
      // thread.
      if (message.CallChange.Equals(CallChange.Added))
      {
        this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(message.Call, CallChange.Added));
      }
      else if (message.CallChange.Equals(CallChange.Removed))
      {
        if (message.HasFailed)
        {
          // CallFailed is raised before Removed so listeners see the status code while the call is
          // still known to them.
          this.OnCallFailed(Services.PhoneService.CallFailedEventArgs.Create(message.Call, message.SipAccountId, (int)message.StatusCode, false));
          this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(message.Call, CallChange.Removed));
        }
        else
        {
          this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(message.Call, CallChange.Removed));
        }
      }
      else
      {
        this.OnCallChanged(Services.PhoneService.CallChangedEventArgs.Create(message.Call, CallChange.Updated));
      }
    }

    /// <summary>
    /// Invokes the <see cref="CallChanged"/> event.
    /// </summary>
    /// <param name="e">Event Arguments</param>
    protected virtual void OnCallChanged(CallChangedEventArgs e)
    {
      // Copying the delegate first keeps an unsubscribe on another thread from leaving a null
      // invocation between the check and the call.
      EventHandler<CallChangedEventArgs> handler = this.CallChanged;
      logger.Trace("Invoking {0} event", nameof(this.CallChanged));

      handler?.Invoke(this, e);
    }

    /// <summary>
    /// Invokes the <see cref="CallFailed"/> event.
    /// </summary>
    /// <param name="e">Event Arguments</param>
    protected virtual void OnCallFailed(CallFailedEventArgs e)
    {
      EventHandler<CallFailedEventArgs> handler = this.CallFailed;
      logger.Trace("Invoking {0} event", nameof(this.CallFailed));

      handler?.Invoke(this, e);
    }

    /// <summary>
    /// Try to get the wrapper with the id.
    /// </summary>
    /// <param name="wrapper">The found wrapper.</param>
    /// <param name="wrapperId">Wrapper id</param>
    /// <returns></returns>
    private bool TryGetWrapper(out PortSipWrapper wrapper, int wrapperId)
    {
      // Only SipAccountNotFoundException becomes false; any other exception propagates to the
      // caller.
      try
      {
        wrapper = this.container.GetPortSipWrapper(wrapperId);
      }
      catch (SipAccountNotFoundException)
      {
        wrapper = null;
        logger.Warn("Unable to find wrapper with AccountId '{0}'", wrapperId);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Try to get an online wrapper with the id.
    /// </summary>
    /// <param name="wrapper">The found wrapper.</param>
    /// <param name="wrapperId">Wrapper id</param>
    /// <returns></returns>
    private bool TryGetOnlineWrapper(out PortSipWrapper wrapper, int wrapperId)
    {
      try
      {
        wrapper = this.container.GetPortSipWrapper(wrapperId);
      }
      catch (SipAccountNotFoundException)
      {
        wrapper = null;
        logger.Warn("Unable to find wrapper with AccountId '{0}'", wrapperId);
        return false;
      }

      // Connection state comes from the wrapper's account, not from the SipCall passed in.
      if (!wrapper.Account.IsConnected)
      {
        logger.Warn("Wrapper with id '{0}' was not ONLINE", wrapperId);

        return false;
      }

      return true;
    }
  }
}
