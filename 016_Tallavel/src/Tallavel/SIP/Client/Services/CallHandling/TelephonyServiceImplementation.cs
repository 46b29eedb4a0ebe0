/*
 * Offers call control over one PortSipAgent and keeps a ConcurrentDictionary of CallSession
 * objects, keyed by session id, that mirrors the agent's calls. Outgoing calls enter it in
 * InitiateCall and incoming ones in the agent's CallSessionCreated handler. The update and removal
 * handlers change or drop the stored session, and each path raises the matching public event. Call
 * commands check ids with the agent's ContainsCall, not the dictionary, before forwarding to the
 * agent. Dispose unsubscribes from the agent and disposes it too.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Ninject.Extensions.Logging;
using Tallavel.Basics;
using Tallavel.SIP.Client.PortSip;

namespace Tallavel.SIP.Client.Services.CallHandling
{
	internal sealed class TelephonyServiceImplementation : ITelephonyService, IDisposable
    {
		private readonly ILogger logger_;
		private readonly PortSipAgent portSipAgent_;
		/// <summary>
		/// A concurrent dictionary, so reads and writes from different threads need no lock.
		/// </summary>
		private readonly ConcurrentDictionary<int, CallSession> callSessions_ = new ConcurrentDictionary<int, CallSession>();
		private bool isDisposed_;

        /// <summary>
        /// Copies the values into a new array on each read, so callers can enumerate it while
        /// sessions are added or removed.
        /// </summary>
        public CallSession[] ActiveCallSessions => callSessions_.Values.ToArray();

	    public bool RejectAllIncomingCalls
	    {
	        get => portSipAgent_.RejectAllIncomingCalls;
	        set => portSipAgent_.RejectAllIncomingCalls = value;
	    }

	    public bool DoNotDisturb { get; set; }

        public event ItemEventHandler<CallSession> CallSessionAdded;
	    public event ItemEventHandler<CallSession> CallSessionUpdated;
	    public event ItemEventHandler<CallSession> CallSessionRemoved;

		/// <summary>
		/// Subscribes to four agent events. Dispose removes the same four handlers, so any new
		/// subscription must be added in both places.
		/// </summary>
		public TelephonyServiceImplementation(ILogger logger, PortSipAgent portSipAgent)
		{
			logger_ = logger;
			portSipAgent_ = portSipAgent;
			portSipAgent_.CallSessionCreated += PortSipAgentCallSessionCreated;
			portSipAgent_.CallSessionRemoved += PortSipAgentCallSessionRemoved;
			portSipAgent_.CallSessionUpdated += PortSipAgentOnCallSessionUpdated;
			portSipAgent_.SipRegistrationRemoved += PortSipAgent_SipRegistrationRemoved;
		}

		/// <summary>
		/// Returns false without contacting the agent for a null or empty number, and false when
		/// Dial fails. Only a successful dial creates and announces a session.
		/// </summary>
		public bool InitiateCall(string number)
		{
            if (string.IsNullOrEmpty(number))
			{
				logger_.Error("TelephonyService [{0}]: The call number was empty.", portSipAgent_.Id);
				return false;
			}

			logger_.Info("TelephonyService [{0}]: Initiating call to {1}", portSipAgent_.Id, number);
			var success = portSipAgent_.Dial(number, out PortSipCallSession session);

			if(!success)
				return false;

			// Outgoing calls start as Ringing, while incoming ones created in
			// PortSipAgentCallSessionCreated start as Ring.
			var callSession = new CallSession(session) {Direction = CallDirection.Outgoing, Status = CallSessionStatus.Ringing};
            logger_.Debug("TelephonyService [{0}]: CallSession [{1}] has been created", portSipAgent_.Id, callSession);
			// The result of TryAdd is not checked, so CallSessionAdded below is raised even when a
			// session with this id is already stored.
			callSessions_.TryAdd(callSession.Id, callSession);

			OnCallSessionAdded(callSession);

			return true;
		}

		public bool RejectCall(int callId)
		{
			// Existence is checked against the agent's calls, not callSessions_. A call the agent
			// knows but the dictionary lacks is still forwarded.
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			logger_.Debug("TelephonyService [{0}]: Trying to reject CallSession [{1}]", portSipAgent_.Id, callId);

			return portSipAgent_.RejectCall(callId);
		}

		public bool EndCall(int callId)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			logger_.Debug("TelephonyService [{0}]: Trying to end CallSession [{1}]", portSipAgent_.Id, callId);

			return portSipAgent_.EndCall(callId);
		}

		public bool AcceptCall(int callId)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			logger_.Debug("TelephonyService [{0}]: Trying to accept CallSession [{1}]", portSipAgent_.Id, callId);

			return portSipAgent_.AcceptCall(callId);
		}

		public bool HoldCall(int callId)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			logger_.Debug("TelephonyService [{0}]: Trying to put CallSession [{1}] on hold", portSipAgent_.Id, callId);
			return portSipAgent_.HoldCall(callId);
		}

		public bool ReactivateCall(int callId)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			logger_.Debug("TelephonyService [{0}]: Trying to activate CallSession [{1}]", portSipAgent_.Id, callId);
			return portSipAgent_.ReactivateCall(callId);
		}

		public bool DeflectCall(int callId, string number)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			// The call is checked before the number, so an unknown call with an empty number logs
			// only the missing-call warning.
			if (string.IsNullOrEmpty(number))
			{
				logger_.Error("TelephonyService [{0}]: The call number was empty.", portSipAgent_.Id);
				return false;
			}

			return portSipAgent_.DeflectCall(callId, number);
		}

		/// <summary>
		/// Both ids must be known to the agent. The first missing one ends the method with a
		/// warning that says whether it was the source or the target.
		/// </summary>
		public bool ReferCall(int sourceCallId, int targetCallId)
		{
			if (!portSipAgent_.ContainsCall(sourceCallId))
			{
				logger_.Warn("TelephonyService [{0}]: No source CallSession with id [{1}] found.", portSipAgent_.Id, sourceCallId);
				return false;
			}

			if (!portSipAgent_.ContainsCall(targetCallId))
			{
				logger_.Warn("TelephonyService [{0}]: No target CallSession with id [{1}] found.", portSipAgent_.Id, targetCallId);
				return false;
			}

			return portSipAgent_.ReferCall(sourceCallId, targetCallId);
		}

		public bool ReferCallUnattended(int callId, int targetCallId, string targetCallNumber)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			if (!portSipAgent_.ContainsCall(targetCallId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, targetCallId);
				return false;
			}

			if (string.IsNullOrEmpty(targetCallNumber))
			{
				logger_.Warn("TelephonyService [{0}]: Target call number was empty.", portSipAgent_.Id);
				return false;
			}

			// Ends the target call first and refers only after that succeeds. If EndCall succeeds
			// but ReferCall fails, the target is already ended and false is returned.
			var status = portSipAgent_.EndCall(targetCallId);

			if (status)
			{
				status = portSipAgent_.ReferCall(callId, targetCallNumber);
			}
			else
			{
				logger_.Warn("TelephonyService [{0}]: Target call [{1}] could not be ended, stopping unattended refer.", portSipAgent_.Id, targetCallId);
			}

			return status;
		}

		/// <summary>
		/// Unlike the three-argument overload, this ends no second call and leaves the whole
		/// transfer to the agent, logging a failure.
		/// </summary>
		public bool ReferCallUnattended(int callId, string targetCallNumber)
		{
			if (!portSipAgent_.ContainsCall(callId))
			{
				logger_.Warn("TelephonyService [{0}]: No CallSession with id [{1}] found.", portSipAgent_.Id, callId);
				return false;
			}

			if (string.IsNullOrEmpty(targetCallNumber))
			{
				logger_.Warn("TelephonyService [{0}]: Target call number was empty.", portSipAgent_.Id);
				return false;
			}

			var status = portSipAgent_.ReferCallUnattended(callId, targetCallNumber);

			if (!status)
			{
				logger_.Warn("TelephonyService [{0}]: unattended call transfer failed of call [{1}] to target [{2}] failed.", portSipAgent_.Id, callId, targetCallNumber);
			}

			return status;
		}

		public void MuteMicrophone()
		{
			portSipAgent_.MuteMicrophone();
		}

		public void UnMuteMicrophone()
		{
			portSipAgent_.UnMuteMicrophone();
		}

		public void MuteSpeakers()
		{
			portSipAgent_.MuteSpeaker();
		}

		public void UnMuteSpeakers()
		{
			portSipAgent_.UnMuteSpeaker();
		}

		/// <summary>
		/// MuteCall and UnMuteCall differ only in the second argument. Unlike the call commands
		/// above, they skip the ContainsCall check and report no result.
		/// </summary>
		public void MuteCall(int callId)
		{
			portSipAgent_.MuteSession(callId, true, false);
		}

		public void UnMuteCall(int callId)
		{
			portSipAgent_.MuteSession(callId, false, false);
		}

		/// <summary>
		/// Finds the first stored session whose Number equals callNumber by ordinal comparison. On
		/// no match it returns false with callSessionId set to -1. Dictionary order is not defined,
		/// so if two sessions share a number, either id may come back.
		/// </summary>
		public bool TryGetCallSession(string callNumber, out int callSessionId)
		{
			callSessionId = -1;

			var callSession = ActiveCallSessions.FirstOrDefault(x => x.Number == callNumber);
			if (callSession == null)
			{
				return false;
			}

			callSessionId = callSession.Id;
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The isDisposed_ flag makes repeated calls do nothing. The agent is disposed here as
		/// well, so it must not be used after this service is disposed.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (isDisposed_)
				return;

			if (disposing && portSipAgent_ != null)
			{
				// unsubscribe
				portSipAgent_.CallSessionCreated -= PortSipAgentCallSessionCreated;
				portSipAgent_.CallSessionRemoved -= PortSipAgentCallSessionRemoved;
				portSipAgent_.CallSessionUpdated -= PortSipAgentOnCallSessionUpdated;
				portSipAgent_.SipRegistrationRemoved -= PortSipAgent_SipRegistrationRemoved;
				portSipAgent_.Dispose();
			}

			isDisposed_ = true;
		}

		#region --- EventRaiser ---

		/// <summary>
		/// The null-conditional Invoke reads the delegate once, so a handler removed on another
		/// thread cannot cause a null reference between the check and the call.
		/// </summary>
		private void OnCallSessionAdded(CallSession callSession)
		{
			CallSessionAdded?.Invoke(this, callSession);
		}

		private void OnCallSessionUpdated(CallSession callSession)
		{
			CallSessionUpdated?.Invoke(this, callSession);
		}

		private void OnCallSessionRemoved(CallSession callSession)
		{
			CallSessionRemoved?.Invoke(this, callSession);
		}

		#endregion

		#region --- PortSipAgent Event Handler ---

		/// <summary>
		/// Incoming sessions are keyed by the agent's SessionId. If that id is already stored,
		/// TryAdd fails, the existing entry stays and no added event is raised.
		/// </summary>
		private void PortSipAgentCallSessionCreated(object sender, ItemEventArgs<PortSipCallSession> e)
		{
			var callSession = new CallSession(e.Item) { Direction = CallDirection.Incoming, Status = CallSessionStatus.Ring };
			logger_.Debug("TelephonyService [{0}]: CallSession [{1}] has been created", portSipAgent_.Id, callSession);
			if (callSessions_.TryAdd(e.Item.SessionId, callSession))
			{
				OnCallSessionAdded(callSession);
			}
		}

		/// <summary>
		/// An id not in the dictionary, for example one cleared after a registration loss, only
		/// logs a warning and raises no removed event.
		/// </summary>
		private void PortSipAgentCallSessionRemoved(object sender, ItemEventArgs<int> e)
		{
		    if (!callSessions_.TryRemove(e.Item, out CallSession session))
		    {
		        logger_.Warn("TelephonyService [{0}]: no CallSession [{1}] found", portSipAgent_.Id, e.Item);
                return;
		    }

		    logger_.Debug("TelephonyService [{0}]: CallSession [{1}] has been removed", portSipAgent_.Id, session);
		    OnCallSessionRemoved(session);
		}

		private void PortSipAgentOnCallSessionUpdated(object sender, ItemEventArgs<PortSipCallSession> e)
		{
		    if (!callSessions_.ContainsKey(e.Item.SessionId))
		    {
		        logger_.Warn("TelephonyService [{0}]: no CallSession [{1}] found", portSipAgent_.Id, e.Item.SessionId);
                return;
		    }

		    var callSession = callSessions_[e.Item.SessionId];
            // CallSession's getters prefer the PortSipCallSession it was built with, so these
            // copied values show only where that object's own Name or Number is null.
            callSession.Name = e.Item.Name;
            callSession.Number = e.Item.Number;

		    // Status changes only while connected: Online when not held, OnHold when held. A
		    // disconnected update keeps the earlier status but still raises the updated event.
		    if (e.Item.IsConnected && !e.Item.HoldState)
		    {
                callSession.Status = CallSessionStatus.Online;
		    }

		    if (e.Item.IsConnected && e.Item.HoldState)
		    {
		        callSession.Status = CallSessionStatus.OnHold;
		    }

		    logger_.Debug("TelephonyService [{0}]: CallSession [{1}] has been updated", portSipAgent_.Id, callSession);
		    OnCallSessionUpdated(callSession);
        }

		/// <summary>
		/// Drops all sessions without raising CallSessionRemoved. Later removal or update events
		/// for those ids are logged and ignored.
		/// </summary>
		private void PortSipAgent_SipRegistrationRemoved(object sender, EventArgs e)
		{
			callSessions_.Clear();
		}

		#endregion
	}
}
