/*
 * Holds the per-call state for one SIP session: the session id, the call, the hold and session
 * flags, refer-call details and message ids. The constructor and Reset put every property back to
 * zero, false or null, so one object can be cleared and reused for another call.
 */
using Tallavel.Access.SipPlugin.Entities.PhoneService;

namespace Tallavel.Access.SipPlugin.PortSip
{
   internal class CallSession
   {
      #region Constructors

      public CallSession()
      {
         this.Reset();
      }

      #endregion

      #region Properties

      public SipCall Call { get; set; }

      public int DialogMessageId { get; set; }

      public bool HasEarlyMedia { get; set; }

      public bool HoldState { get; set; }

      public bool IsReferCall { get; set; }

      public int OriginCallSessionId { get; set; }

      public int OutOfDialogMessageId { get; set; }

      public bool RecvCallState { get; set; }

      public int SessionId { get; set; }

      public bool SessionState { get; set; }

      #endregion

      #region Methods

      /// <summary>
      /// Sets the refer flag and the origin session id together, so the two values cannot be
      /// updated separately through this method.
      /// </summary>
      public void MarkAsReferCall(bool referCall, int originCallSessionId)
      {
         this.IsReferCall = referCall;
         this.OriginCallSessionId = originCallSessionId;
      }

      /// <summary>
      /// Clears all ten properties, including Call, so nothing from the previous session stays on a
      /// reused object.
      /// </summary>
      public void Reset()
      {
         this.SessionId = 0;
         this.Call = null;
         this.HoldState = false;
         this.SessionState = false;
         this.RecvCallState = false;
         this.OriginCallSessionId = 0;
         this.IsReferCall = false;
         this.HasEarlyMedia = false;
         this.DialogMessageId = 0;
         this.OutOfDialogMessageId = 0;
      }

      #endregion
   }
}
