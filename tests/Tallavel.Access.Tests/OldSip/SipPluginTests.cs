/*
 * Drives the older SIP plug-in through registration and a call, with the PortSIP layer's static
 * Simulate* members answering. The constructor composes the kernel from the plug-in's core modules
 * and takes both services from one ISipServiceFactory. It builds a loopback account with a random
 * authentication name, so a registrar answer queued under one test's name cannot reach another
 * test. Results arrive through events, so each test turns them into TaskCompletionSources and
 * waits on them with a bounded timeout.
 */
namespace Tallavel.Access.Tests.OldSip
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Threading.Tasks;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using PortSIP;
    using Tallavel.Access.SipPlugin;
    using Tallavel.Access.SipPlugin.Entities;
    using Tallavel.Access.SipPlugin.Entities.PhoneService;
    using Tallavel.Access.SipPlugin.Services;
    using Tallavel.Access.SipPlugin.Services.PhoneService;
    using Tallavel.Access.SipPlugin.Services.RegistrationService;
    using Xunit;

    /// <summary>
    /// The older SIP plug-in composed from its Ninject modules, over the older PortSIP stand-in, whose
    /// static Simulate* members play the SIP server and the callee.
    /// </summary>
    public class SipPluginTests
    {
        /// <summary>
        /// Upper bound for each wait on an event, so a test fails instead of hanging when an event
        /// never comes.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private readonly IRegistrationService registration_;
        private readonly IPhoneService phone_;
        private readonly SipAccount account_;

        public SipPluginTests()
        {
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule());
            kernel.Load(new FuncModule());
            kernel.Load(new NinjectCoreModule());
            kernel.Load(new ServicesCoreModule());
            kernel.Load(new EntitiesCoreModule());

            var factory = kernel.Get<ISipServiceFactory>();
            registration_ = factory.CreateRegistrationService();
            phone_ = factory.CreatePhoneService();
            account_ = SipAccountFactory.Create()
                .WithAccountId(7)
                .WithAuthenticationName("old" + Guid.NewGuid().ToString("N").Substring(0, 8))
                .WithPassword("secret")
                .AtServer(IPAddress.Loopback)
                .Execute();
        }

        [Fact]
        public void RegisterThenPlaceAndHangUpACall()
        {
            var registered = new TaskCompletionSource<int>();
            // TrySetResult, so a second raise of the event does not throw.
            registration_.SipRegistrationSuccessful += (s, e) => registered.TrySetResult(e.SipAccountId);
            registration_.Connect(account_);
            Assert.True(registered.Task.Wait(Timeout));
            Assert.True(account_.IsConnected);

            // A concurrent queue, because CallChanged can be raised off the test thread while the
            // test reads the changes.
            var changes = new ConcurrentQueue<(CallChange, CallState)>();
            var online = new TaskCompletionSource<SipCall>();
            phone_.CallChanged += (s, e) =>
            {
                changes.Enqueue((e.Change, e.Call.State));
                if (e.Call.State == CallState.Online)
                    online.TrySetResult(e.Call);
            };

            SipCall call = phone_.Dial(account_, "301");
            // Dial returns the call already in Ringing. Online comes later through CallChanged.
            Assert.Equal(CallState.Ringing, call.State);
            Assert.True(online.Task.Wait(Timeout));
            Assert.Same(call, online.Task.Result);

            phone_.HangupCall(call);
            // Only two changes are recorded: none for Ringing, one Updated for Online, and the
            // Removed change still reports Online. Both are in the queue by the time HangupCall
            // returns.
            Assert.Equal(new[] { (CallChange.Updated, CallState.Online), (CallChange.Removed, CallState.Online) }, changes);
            // The line is free again.
            Assert.NotNull(phone_.Dial(account_, "302"));
        }

        [Fact]
        public void RegistrationTimingOutReportsTheServerUnreachableAndDropsTheAccount()
        {
            // Queued before Connect, so the registrar answers this account's name with 408.
            PortSIPLib.SimulateRegistrarAnswer(account_.AuthenticationName, 408, "Request Timeout");
            var failed = new TaskCompletionSource<SipRegistrationChangeReason>();
            registration_.SipRegistrationFailed += (s, e) => failed.TrySetResult(e.Reason);

            registration_.Connect(account_);

            Assert.True(failed.Task.Wait(Timeout));
            // A 408 answer is reported as ServerUnreachable.
            Assert.Equal(SipRegistrationChangeReason.ServerUnreachable, failed.Task.Result);
            Assert.False(account_.IsConnected);
            // The failed account is not kept among the current SIP users.
            Assert.Empty(registration_.CurrentSipUsers);
        }
    }
}
