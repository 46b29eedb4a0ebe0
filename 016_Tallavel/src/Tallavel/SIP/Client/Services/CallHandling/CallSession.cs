/*
 * Holds one call's id, name, number, status, direction and call type. When built around a
 * PortSipCallSession, Id, Name and Number are read from that object. They fall back to the local
 * fields only where its value is null, and Update swaps the object in.
 */
using Tallavel.SIP.Client.PortSip;

namespace Tallavel.SIP.Client.Services.CallHandling
{
	public sealed class CallSession
	{
		private PortSipCallSession portSipCallSession_;
		private int id_;
		private string name_ = string.Empty;
		private string number_ = string.Empty;

		public CallDirection Direction { get; internal set; } = CallDirection.Outgoing;

        /// <summary>
        /// For sessions with no PortSipCallSession, every value comes from these fields and the
        /// internal setters.
        /// </summary>
        internal CallSession(int id)
		{
			id_ = id;
			Direction = CallDirection.Outgoing;

			CallType = CallType.Default;
		}

		/// <summary>
		/// Direction is not set here, so it keeps its Outgoing default unless the caller's
		/// initializer changes it.
		/// </summary>
		internal CallSession(PortSipCallSession portSipCallSession)
		{
			portSipCallSession_ = portSipCallSession;

			CallType = portSipCallSession.CallType;
		}

		public int Id
		{
			get => portSipCallSession_?.SessionId ?? id_;
			internal set => id_ = value;
		}

		public string Name
		{
			get => portSipCallSession_?.Name ?? name_;
			internal set => name_ = value;
		}

		public string Number
		{
			get => portSipCallSession_?.Number ?? number_;
			internal set => number_ = value;
		}

		public CallSessionStatus Status { get; internal set; }
		public CallType CallType { get; internal set; }

        public override string ToString()
		{
			return $"CallSession || {Id} | {Number} | {Name} | {Status} | {Direction} | {CallType} ||";
		}

		internal void Update(PortSipCallSession portSipCallSession)
		{
			portSipCallSession_ = portSipCallSession;
		}
	}
}
