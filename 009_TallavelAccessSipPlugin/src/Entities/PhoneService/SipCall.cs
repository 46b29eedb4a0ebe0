namespace Tallavel.Access.SipPlugin.Entities.PhoneService
{
    /// <summary>
    /// One call of one SIP account. The account id and the SDK's session id identify it; CallId joins
    /// them, e.g. account 3 and session 12 give "3_12", as the call list's view models do.
    /// </summary>
    public class SipCall
    {
        public SipCall(int accountId, int sessionId)
        {
            this.AccountId = accountId;
            this.SessionId = sessionId;
        }

        public int AccountId { get; }

        public int SessionId { get; }

        public string CallId => $"{this.AccountId}_{this.SessionId}";

        public string CallNumber { get; set; } = string.Empty;

        public string DisplayName { get; set; } = string.Empty;

        public bool IsIncoming { get; set; }

        /// <summary>
        /// Set from the calltype of an incoming call's signaling (calltype=doorcall).
        /// </summary>
        public bool IsDoorcall { get; set; }

        /// <summary>
        /// Set from the calltype of an incoming call's signaling (calltype=storeycall).
        /// </summary>
        public bool IsStoreycall { get; set; }

        public CallState State { get; set; }
    }
}
