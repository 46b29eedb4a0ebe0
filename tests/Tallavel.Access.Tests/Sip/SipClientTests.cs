/*
 * Tests the SIP user agent, with the PortSIP layer's static Simulate* members playing the server
 * and remote parties. The extern alias reaches that layer under the name Remote. Each test
 * instance uses a unique user name and records every registration and call-session event as a
 * string in events_, so tests assert event order by comparing that list. Register picks a free
 * loopback port and registers. Settle blocks until queued callbacks have been delivered, and tests
 * call it after any step whose result arrives by callback, before reading state.
 */
extern alias PortSIPLibrary;

namespace Tallavel.Access.Tests.Sip
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Sockets;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using Tallavel.Basics.Extensions;
    using Tallavel.SIP.Client;
    using Tallavel.SIP.Client.PortSip;
    using Tallavel.SIP.Client.Services.CallHandling;
    using Tallavel.SIP.Client.Services.Registration;
    using Xunit;
    using Remote = PortSIPLibrary::PortSIP.PortSIPLib;

    /// <summary>
    /// The SIP user agent composed as the client does (SipClientNinjectModule in the kernel), over the
    /// PortSIP stand-in, whose static Simulate* members play the server and the remote parties.
    /// </summary>
    public class SipClientTests
    {
        /// <summary>
        /// A unique name keeps registrar answers and incoming calls, which are keyed by user, from
        /// reaching another test.
        /// </summary>
        private readonly string user_ = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly ISipUserAgent agent_;
        private readonly List<string> events_ = new List<string>();

        public SipClientTests()
        {
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new FuncModule());
            kernel.Load(new SipClientNinjectModule());
            agent_ = kernel.Get<ISipUserAgent>();

            agent_.RegistrationService.RegistrationSuccessful += (s, e) => events_.Add("registered");
            agent_.RegistrationService.RegistrationFailed += (s, e) => events_.Add("failed " + e.Item);
            agent_.RegistrationService.RegistrationRemoved += (s, e) => events_.Add("removed");
            // Texts such as "added Outgoing Ringing" are built from the Direction and Status
            // values at the moment the session is added.
            agent_.TelephonyService.CallSessionAdded += (s, e) => events_.Add($"added {e.Item.Direction} {e.Item.Status}");
            agent_.TelephonyService.CallSessionRemoved += (s, e) => events_.Add("ended");
        }

        private ITelephonyService Telephony => agent_.TelephonyService;

        [Fact]
        public void RegisterThenDeregister()
        {
            Register();
            agent_.RegistrationService.Deregister(true);

            // Exactly these two events, in this order, with no failure in between.
            Assert.Equal(new[] { "registered", "removed" }, events_);
            // The account is gone from the server: nobody can call it any more.
            Assert.True(Remote.SimulateIncomingCall(user_, "sip:300@127.0.0.1", "Door", null) < 0);
        }

        [Fact]
        public void RefusedRegisterReportsTheServersAnswer()
        {
            // Queued before Register, so the registrar refuses with 403. Only the failure event is
            // recorded, carrying SipStatusCode.Forbidden.
            Remote.SimulateRegistrarAnswer(user_, 403, "Forbidden");
            Register();

            Assert.Equal(new[] { "failed " + SipStatusCode.Forbidden }, events_);
        }

        [Fact]
        public void PlacedCallGoesOnlineWhenAnswered()
        {
            Register();
            // True means the call was started. It becomes Online only once Settle has delivered
            // the answer.
            Assert.True(Telephony.InitiateCall("201"));
            Settle();

            var call = Assert.Single(Telephony.ActiveCallSessions);
            // The session was added while Ringing and later changed to Online in place, so it is
            // still the single active session.
            Assert.Contains("added Outgoing Ringing", events_);
            Assert.Equal(CallSessionStatus.Online, call.Status);
            // The session can also be found by the number that was dialled.
            Assert.True(Telephony.TryGetCallSession("201", out var id) && id == call.Id);
        }

        [Fact]
        public void IncomingCallIsAccepted()
        {
            Register();
            // Returns the session id the telephony calls take. RegisterThenDeregister treats a
            // negative value as a call that could not be placed.
            var id = Remote.SimulateIncomingCall(user_, "sip:300@127.0.0.1", "Door", null);

            // The incoming call is added in Ring status before any Settle.
            Assert.Contains("added Incoming Ring", events_);
            Assert.True(Telephony.AcceptCall(id));
            Settle();
            var call = Assert.Single(Telephony.ActiveCallSessions);
            Assert.Equal(("300", "Door", CallSessionStatus.Online), (call.Number, call.Name, call.Status));
        }

        [Fact]
        public void CallIsHeldAndResumed()
        {
            var id = PlaceConnectedCall();

            // Holding and reactivating change the status at once, without waiting on Settle.
            Assert.True(Telephony.HoldCall(id));
            Assert.Equal(CallSessionStatus.OnHold, Telephony.ActiveCallSessions[0].Status);
            Assert.True(Telephony.ReactivateCall(id));
            Assert.Equal(CallSessionStatus.Online, Telephony.ActiveCallSessions[0].Status);
        }

        [Fact]
        public void TransferredCallLeavesOnceTheTransferSucceeds()
        {
            var id = PlaceConnectedCall();

            // An unattended refer first puts the call on hold. The call leaves only after Settle
            // delivers the transfer's success.
            Assert.True(Telephony.ReferCallUnattended(id, "202"));
            Assert.Equal(CallSessionStatus.OnHold, Telephony.ActiveCallSessions[0].Status);
            Settle();
            Assert.Empty(Telephony.ActiveCallSessions);
            Assert.Contains("ended", events_);
        }

        [Fact]
        public void HungUpCallIsRemoved()
        {
            var id = PlaceConnectedCall();

            // EndCall removes the session and raises the ended event before it returns.
            Assert.True(Telephony.EndCall(id));
            Assert.Empty(Telephony.ActiveCallSessions);
            Assert.Contains("ended", events_);
        }

        [Fact]
        public void RejectedCallIsGoneAtTheStack()
        {
            Register();
            var id = Remote.SimulateIncomingCall(user_, "sip:300@127.0.0.1", "Door", null);

            Assert.True(Telephony.RejectCall(id));
            Assert.Empty(Telephony.ActiveCallSessions);
            // The caller was answered: its call no longer exists to hang up.
            Assert.False(Remote.SimulateRemoteHangUp(id));
        }

        [Fact]
        public void ActionOnUnknownSessionIsRefused()
        {
            var id = PlaceConnectedCall();

            // id + 1000 names no session, so the refer is refused and the existing call stays
            // Online.
            Assert.False(Telephony.ReferCall(id, id + 1000));
            Assert.Equal(CallSessionStatus.Online, Telephony.ActiveCallSessions[0].Status);
        }

        [Fact]
        public void VolumesReadBackAsSet()
        {
            agent_.ConfigService.RenderVolume = 50;
            agent_.ConfigService.CaptureVolume = 1;

            Assert.Equal((50, 1), (agent_.ConfigService.RenderVolume, agent_.ConfigService.CaptureVolume));
        }

        /// <summary>
        /// Registers, dials 201, settles until it connects, and returns the id of the only active
        /// session.
        /// </summary>
        private int PlaceConnectedCall()
        {
            Register();
            Telephony.InitiateCall("201");
            Settle();
            return Telephony.ActiveCallSessions[0].Id;
        }

        private void Register()
        {
            // Port 0 makes the system choose a free port. The listener is stopped at once, so only
            // its number is used as the registration domain's port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            agent_.RegistrationService.Register(new RegistrationData
            {
                AuthId = user_,
                Password = "secret".ToSecureString(),
                Domain = new IPEndPoint(IPAddress.Loopback, port),
                LogLevel = SipLogLevel.None,
                UseSimulatedDevices = true
            });
            Settle();
        }

        /// <summary>
        /// Fails the test if pending callbacks are not all delivered within five seconds.
        /// </summary>
        private static void Settle() => Assert.True(Remote.WaitForPendingCallbacks(TimeSpan.FromSeconds(5)));
    }
}
