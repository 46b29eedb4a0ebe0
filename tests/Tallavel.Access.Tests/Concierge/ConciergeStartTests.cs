/*
 * Checks the Concierge kernel from ConciergeHelper.CreateKernel. It runs as the porter and holds
 * the parts the porter's handlers use. Its display mode handler turns call counts on the message
 * bus into show and hide requests. It also streams the porter's desk camera to a call's video sink
 * on an AccessServerHost seeded with Seed. Events are buffered by Events, subscribed before the
 * action that raises them, and read in order by Next.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AccessServer;
using Ninject;
using Tallavel.Access.Concierge.Handler;
using Tallavel.Access.Concierge.Miscellaneous;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.WebSocketModule;
using Tallavel.Access.WebSocketModule.Scaffolding.WebSocket;
using Tallavel.Access.WebSocketModule.Services.Common;
using Tallavel.Access.WebSocketModule.Services.ConnectionService;
using Tallavel.Access.WebSocketModule.Services.TelephonyService;
using Xunit;

namespace Tallavel.Access.Tests.Concierge
{
    /// <summary>
    /// The Concierge's kernel as its start composes it (ConciergeHelper.CreateKernel: all but the views and
    /// the WPF Dispatcher), against the stand-in server on 127.0.0.1 and a free port.
    /// </summary>
    public sealed class ConciergeStartTests
    {
        /// <summary>
        /// Holds one porter user (1050) with the camera cam-desk, and one online internal call for
        /// 1050 whose video sink is 1002-video. The last test asserts exactly these values.
        /// </summary>
        private const string Seed = """
            { "serverId": "S1",
              "users": [ { "account": "porter", "password": "porter", "info": { "entityId": "1050", "name": "Porter's desk", "class": "asc",
                  "callnumber": "50", "hasCamera": true, "cameras": [ "cam-desk" ] } } ],
              "cameras": [ { "entid": "cam-desk", "displayName": "Desk", "status": "Idle",
                  "resolutions": [ { "encoder": "h264", "encoderparam": "baseline", "resx": 352, "resy": 288 } ] } ],
              "callField": { "1050": [ { "objectId": 3, "sipCallId": "c3@S1", "status": "ONLINE", "incoming": true, "callType": "intern",
                  "remoteEntityId": "1002", "remotePhoneNumber": "14", "remoteName": "Flat 14", "videoSink": "1002-video" } ] } }
            """;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh kernel.
        /// </summary>
        private readonly IKernel kernel_ = ConciergeHelper.CreateKernel();

        [Fact]
        public void KernelRunsAsPorterAndHoldsThePortersFunctionHandlersParts()
        {
            // The session container creates the porter's function handler for this type only.
            Assert.Equal(AppType.Porter, kernel_.Get<AppCommons>().AppType);
            Assert.NotNull(kernel_.Get<IWebSocketUserAgent>().VideoService);
            Assert.NotNull(kernel_.Get<IMessageManager>());
            Assert.NotNull(kernel_.Get<SessionData>());
            Assert.NotNull(kernel_.Get<SharedData>());
        }

        [Fact]
        public void DisplayModeHandlerShowsOnTheFirstCallAndHidesAfterTheLastOnlyWithAutoHide()
        {
            var handler = kernel_.Get<IAscHandlerFactory>().CreateAscDisplayModeHandler();
            var requests = new ConcurrentQueue<string>();
            handler.ShowMainWindowRequested += (s, e) => requests.Enqueue("show");
            handler.HideMainWindowRequested += (s, e) => requests.Enqueue("hide");
            var messages = kernel_.Get<IMessageManager>();
            void Calls(int count) => messages.Send(CallHandlerCallListUpdatedMessage.Create(this, CallListUpdate.Updated, null, count));

            // With AutoHide off, 1 call shows, 2 asks nothing and 0 hides nothing. With AutoHide
            // on, 1 shows again and 0 hides, giving show, show, hide.
            Calls(1);
            Calls(2);
            Calls(0);
            // The test relies on the kernel handing out the same SharedData the handler reads.
            kernel_.Get<SharedData>().ApplicationSettings.AutoHide = true;
            Calls(1);
            Calls(0);

            Assert.Equal(new[] { "show", "show", "hide" }, requests);
        }

        [Fact]
        public async Task PortersDeskCameraIsSentToTheCallsVideoSinkAndStopped()
        {
            await using var server = await AccessServerHost.StartAsync(Seed);
            // Keeps the URI the client is given but connects it to the server's port. Single
            // throws unless exactly one parameter holds a Uri.
            kernel_.Bind<IClientWebSocket>().ToMethod(ctx =>
            {
                var uri = (Uri)ctx.Parameters.Single(p => p.Value is Uri).Value;
                return new WatsonWebSocketClient(new UriBuilder(uri) { Port = server.Port }.Uri);
            });
            var agent = kernel_.Get<IWebSocketUserAgent>();
            // Subscribing before TryConnect keeps the states raised while connecting; the
            // collection holds them until Next reads them.
            var states = Events<ConnectionStateChangedEventArgs>(h => agent.ConnectionServiceService.ConnectionStateChanged += h);
            Assert.True(agent.ConnectionServiceService.TryConnect("porter", "porter", IPAddress.Loopback));
            Next(states, e => e.ConnectionState == ConnectionState.Authentication);
            var calls = Events<CallFieldUpdatedEventArgs>(h => agent.TelephonyService.CallFieldUpdated += h);
            agent.TelephonyService.SubscribeCallField();
            // The first call field update must hold exactly the seeded call.
            var call = Next(calls).CurrentCallField.Single();

            // What the porter's function handler sends: the desk camera of the session to the call's video sink.
            var sessionData = kernel_.Get<SessionData>();
            // The client info gives the session its PortersDeskCamera, which the assertion below
            // expects to be cam-desk.
            sessionData.Update(agent.ConnectionServiceService.ClientInfo);
            var answers = Events<RequestResponseEventArgs>(h => agent.VideoService.PortersDeskRequestResponseReceived += h);
            agent.VideoService.RequestStartPortersDesk(sessionData.PortersDeskCamera, call.VideoSink);

            Assert.False(Next(answers).HasFailed);
            var stream = server.State.GetStreams().Single();
            Assert.Equal(("cam-desk", "porter", "1002-video"), (stream.Camera, stream.Kind, stream.RecipientEntityId));

            agent.VideoService.RequestStopPortersDesk(sessionData.PortersDeskCamera, call.VideoSink);
            Assert.False(Next(answers).HasFailed);
            // Stopping with the same camera and sink must leave the server with no streams.
            Assert.Empty(server.State.GetStreams());
        }

        private static BlockingCollection<T> Events<T>(Action<EventHandler<T>> subscribe)
        {
            var received = new BlockingCollection<T>();
            subscribe((sender, e) => received.Add(e));
            return received;
        }

        /// <summary>The next received item that matches; fails after 10 s without one.</summary>
        private static T Next<T>(BlockingCollection<T> received, Func<T, bool> match = null)
        {
            var end = DateTime.UtcNow.AddSeconds(10);
            // The deadline is fixed once, so each wait takes only the time left. Math.Max keeps
            // the timeout from going negative, which TryTake rejects. After 4 s of non-matching
            // items, the next wait is at most 6 s.
            while (received.TryTake(out var item, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))))
            {
                if (match == null || match(item))
                {
                    return item;
                }
            }

            throw new TimeoutException($"No {typeof(T).Name} within 10 s");
        }
    }
}
