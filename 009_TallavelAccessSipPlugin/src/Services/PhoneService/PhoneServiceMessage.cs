using JetBrains.Annotations;
using Tallavel.Access.SipPlugin.Entities.PhoneService;
using Tallavel.Access.SipPlugin.PortSip;
using Tallavel.Access.SipPlugin.Util;

namespace Tallavel.Access.SipPlugin.Services.PhoneService
{
  /// <summary>
  /// Carries a call change from a wrapper to subscribers through the aggregator. Removed together
  /// with HasFailed makes PhoneService raise CallFailed before Removed.
  /// </summary>
  internal class PhoneServiceMessage
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="PhoneServiceMessage" /> class.
    /// </summary>
    /// <param name="sipAccountId">The sip account id.</param>
    /// <param name="callChange">The <see cref="CallChange"/> type.</param>
    /// <param name="call">The <see cref="SipCall"/>.</param>
    /// <param name="hasFailed">A value indicating whether this instance has the state <see cref="CallState.Failure"/>.</param>
    public PhoneServiceMessage(int sipAccountId, CallChange callChange, SipCall call, bool hasFailed)
    {
      this.SipAccountId = sipAccountId;
      this.CallChange = callChange;
      this.Call = call;
      this.HasFailed = hasFailed;
    }

    /// <summary>
    /// Gets the sip account id.
    /// </summary>
    public int SipAccountId
    {
      get; set;
    }

    /// <summary>
    /// Gets the call change.
    /// </summary>
    public CallChange CallChange
    {
      get; set;
    }

    /// <summary>
    /// Gets the call.
    /// </summary>
    public SipCall Call
    {
      get; set;
    }

    /// <summary>
    /// Gets the a value indicating whether this message has failed with <see cref="CallState.Failure"/> state.
    /// </summary>
    public bool HasFailed
    {
      get; set;
    }

    /// <summary>
    /// Gets the status code of the call session.
    /// </summary>
    public SipStatusCode StatusCode
    {
      // Stays at the enum default unless the failure overload sets it.
      get;
      internal set;
    }

    /// <summary>
    /// Creates a new instance of <see cref="PhoneServiceMessage" />
    /// </summary>
    /// <param name="sipAccountId">The sip account id.</param>
    /// <param name="callChange">The <see cref="CallChange"/> type.</param>
    /// <param name="call">The <see cref="SipCall"/>.</param>
    /// <param name="hasFailed">A value indicating whether this instance has the state <see cref="CallState.Failure"/>.</param>
    public static PhoneServiceMessage Create(int sipAccountId, CallChange callChange, [NotNull] SipCall call, bool hasFailed = false)
    {
      return new PhoneServiceMessage(sipAccountId, callChange, call, hasFailed);
    }

    /// <summary>
    /// Create a new instance of <see cref="PhoneServiceMessage"/> with a has failed flag.
    /// </summary>
    /// <param name="sipCall">The sip call.</param>
    /// <param name="statusCode">The status code.</param>
    public static PhoneServiceMessage Create([NotNull] SipCall sipCall, int statusCode)
    {
      // Failure messages are always Removed with HasFailed true. Casting int to an enum does no
      // range check, so an unlisted code such as 499 keeps its numeric value.
      return new PhoneServiceMessage(sipCall.AccountId, CallChange.Removed, sipCall, true)
      {
        StatusCode = (SipStatusCode)statusCode
      };
    }
  }
}
