/*
 * Tests the WebSocket user agent against a server host started for each test, over TLS or plain
 * ports on loopback. Each test logs on through the connection service and hooks service events
 * into BlockingCollections with Events. It then starts an operation and uses Next to wait up to 10
 * s for the matching event. server_.State is used both to check what the server recorded and to
 * change server data so that it pushes updates. Handlers must be hooked before the request that
 * causes their event, or the event can be missed. Dispose disconnects a still-connected agent and
 * waits for Disconnected before shutting the server down.
 */
namespace Tallavel.Access.Tests.WebSocket
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.Json.Nodes;
    using AccessServer;
    using Ninject;
    using Ninject.Extensions.Factory;
    using Ninject.Extensions.Logging.NLog4;
    using Tallavel.Access.WebSocketModule;
    using Tallavel.Access.WebSocketModule.Scaffolding.WebSocket;
    using Tallavel.Access.WebSocketModule.Services;
    using Tallavel.Access.WebSocketModule.Services.CallDetailRecordsService;
    using Tallavel.Access.WebSocketModule.Services.Common;
    using Tallavel.Access.WebSocketModule.Services.ImageMemoryService;
    using Tallavel.Access.WebSocketModule.Services.ConnectionService;
    using Tallavel.Access.WebSocketModule.Services.TelephonyService;
    using Tallavel.Access.WebSocketModule.Services.VCardService;
    using Tallavel.Access.WebSocketModule.Services.VideoService;
    using Tallavel.Access.WebSocketModule.Services.VoiceMailRecordsService;
    using Xunit;

    /// <summary>Runs alone: the client's message loops hold pool threads, which would slow the timed tests of other classes.</summary>
    [CollectionDefinition(nameof(WebSocketClientTests), DisableParallelization = true)]
    public class WebSocketCollection
    {
    }

    /// <summary>
    /// The WebSocket client composed as the programs do (WebSocketNInjectModule in the kernel) against the
    /// stand-in server, seeded from Data/WebSocketSeed.json, on 127.0.0.1 and free ports. The code opens the
    /// protocol's fixed ports 3122/3123; the kernel's client socket binding only maps them to the server's.
    /// </summary>
    [Collection(nameof(WebSocketClientTests))]
    public sealed class WebSocketClientTests : IDisposable
    {
        /// <summary>
        /// A field initializer runs before the constructor, so the server and its ports already
        /// exist when CreateAgent binds the socket factory; xUnit builds a new instance, and so a
        /// new server, for every test.
        /// </summary>
        private readonly AccessServerHost server_ = AccessServerHost.Start(Path.Combine(AppContext.BaseDirectory, "Data", "WebSocketSeed.json"), useTls: true);
        private readonly IWebSocketUserAgent agent_;
        /// <summary>
        /// Receives every ConnectionStateChanged of agent_ in order; Next takes items out, so
        /// states skipped by a match are lost to later calls.
        /// </summary>
        private readonly BlockingCollection<ConnectionStateChangedEventArgs> states_ = new BlockingCollection<ConnectionStateChangedEventArgs>();

        public WebSocketClientTests() => agent_ = CreateAgent(states_);

        private IConnectionService Connection => agent_.ConnectionServiceService;

        public void Dispose()
        {
            // Waiting for Disconnected lets the session close before the server goes away; an
            // agent that is not connected is left as it is.
            if (Connection.IsConnected && Connection.TryDisconnect())
            {
                Next(states_, e => e.ConnectionState == ConnectionState.Disconnected);
            }

            // Dispose is synchronous, so it blocks on the asynchronous shutdown.
            server_.DisposeAsync().AsTask().Wait();
        }

        [Fact]
        public void LogOnOverTlsFetchesTheClientInfo()
        {
            // With useTls the client targets port 3123, which the binding in CreateAgent redirects
            // to server_.TlsPort.
            LogOn(useTls: true);

            var info = Connection.ClientInfo;
            Assert.Equal(("S1", "1001", "Flat 12", "12"), (info.ServerId, info.EntityId, info.Name, info.CallNumber));
            Assert.Equal((AccessClientType.Asht, ClientPermission.ReadWrite), (info.ClientType, info.ClientPermission));
            Assert.Equal(("S1/1001/dnd", "cam-door1", "sip-1001"), (info.DndAddress, info.PrimaryPortersCamera, info.GetSipPassword()));
            // Checks on the server side that exactly one account is logged on.
            Assert.Equal(new[] { "flat12" }, server_.State.LoggedOnAccounts);
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            // TryConnect returns true even for a wrong password; the refusal only shows up later
            // as a state change.
            Assert.True(Connection.TryConnect("flat12", "wrong", IPAddress.Loopback));

            // Any Connecting states are skipped; the first other state has to be a Disconnected
            // caused by the auth error.
            var state = Next(states_, e => e.ConnectionState != ConnectionState.Connecting);
            Assert.Equal((ConnectionState.Disconnected, ChangeReason.WebSocketAuthError), (state.ConnectionState, state.ChangeReason));
            Assert.Empty(server_.State.LoggedOnAccounts);
        }

        [Fact]
        public void SecondLogOnOfTheAccountEndsThisSessionAsDuplicate()
        {
            LogOn();
            var otherStates = new BlockingCollection<ConnectionStateChangedEventArgs>();
            // A separate kernel and agent log on to the same account, with their own state queue.
            var other = CreateAgent(otherStates);
            LogOn(other, otherStates);

            // The first session's ending shows up as a Connected state carrying DuplicateSession,
            // followed by a Disconnected with reason Unspecified.
            Assert.Equal(ChangeReason.DuplicateSession, Next(states_, e => e.ConnectionState == ConnectionState.Connected).ChangeReason);
            Assert.Equal(ChangeReason.Unspecified, Next(states_, e => e.ConnectionState == ConnectionState.Disconnected).ChangeReason);
            // Dispose only handles agent_, so the second session is closed here.
            Assert.True(other.ConnectionServiceService.TryDisconnect());
            Next(otherStates, e => e.ConnectionState == ConnectionState.Disconnected);
        }

        [Fact]
        public void LogOffClosesTheSession()
        {
            LogOn();
            Assert.True(Connection.TryDisconnect());

            Assert.Equal(ChangeReason.Requested, Next(states_, e => e.ConnectionState == ConnectionState.Disconnected).ChangeReason);
            Assert.Empty(server_.State.LoggedOnAccounts);
        }

        [Fact]
        public void CallFieldSubscriptionGetsTheCallsPushedUpdatesAndNoCallsOnceTheLastEnds()
        {
            LogOn();
            var telephony = agent_.TelephonyService;
            // The handler is hooked before subscribing, so the first push is captured.
            var updates = Events<CallFieldUpdatedEventArgs>(h => telephony.CallFieldUpdated += h);
            telephony.SubscribeCallField();

            // The seed holds one ringing incoming call for entity 1001, shown with camera
            // cam-door1.
            var call = Assert.Single(Next(updates).CurrentCallField);
            Assert.Equal(("c17@S1", CallFieldStatus.Ring, true, "cam-door1"), (call.Id, call.Status, call.Incoming, call.VideoSource));

            var online = server_.State.GetCallField("1001")[0];
            online["status"] = "ONLINE";
            // Writing the changed call back makes the server push the whole call field again, this
            // time with status ONLINE.
            server_.State.UpsertCall("1001", online);
            Assert.Equal(CallFieldStatus.Online, Assert.Single(Next(updates).CurrentCallField).Status);

            // Removing call 17, the c17@S1 seen above, leaves no calls, and the push carries an
            // empty list.
            server_.State.RemoveCall("1001", 17);
            Assert.Empty(Next(updates).CurrentCallField);
        }

        [Fact]
        public void MessagesAfterAListenerThrewAreStillHandled()
        {
            LogOn();
            var telephony = agent_.TelephonyService;
            var updates = Events<CallFieldUpdatedEventArgs>(h => telephony.CallFieldUpdated += h);
            var thrown = false;
            // This handler is hooked after the collector, so the collector still gets the first
            // update before this one throws on it, once.
            telephony.CallFieldUpdated += (s, e) => { if (!thrown) { thrown = true; throw new InvalidOperationException("listener fault"); } };
            telephony.SubscribeCallField();
            Assert.Single(Next(updates).CurrentCallField);

            server_.State.RemoveCall("1001", 17);
            // Arrives only if the client kept processing messages after the exception.
            Assert.Empty(Next(updates).CurrentCallField);
        }

        [Fact]
        public void CtiClientDialsThroughItsDeskPhone()
        {
            // The desk account is not the one LogOn uses, so the connect and the wait for
            // Authentication are written out here.
            Assert.True(Connection.TryConnect("desk", "desk", IPAddress.Loopback));
            Next(states_, e => e.ConnectionState == ConnectionState.Authentication);
            var telephony = agent_.TelephonyService;
            var updates = Events<CallFieldUpdatedEventArgs>(h => telephony.CallFieldUpdated += h);
            var answers = Events<RequestResponseEventArgs>(h => telephony.AssistantRequestStatus += h);
            telephony.SubscribeCallField();

            telephony.StartAssistantCall("14");
            Assert.False(Next(answers).HasFailed);
            // The match skips updates that do not hold exactly one call, such as an empty field
            // pushed right after subscribing.
            var call = Next(updates, e => e.CurrentCallField.Count == 1).CurrentCallField.Single();
            Assert.Equal(("14", false, CallFieldStatus.Invite), (call.RemotePhoneNumber, call.Incoming, call.Status));
        }

        [Fact]
        public void ContactsAddedUpdatedAndDeletedShowInTheContactList()
        {
            LogOn();
            var vCards = agent_.VCardService;
            var lists = Events<ItemListRetrievedEventArgs<VCard>>(h => vCards.VCardListUpdatedReceived += h);
            var done = Events<RequestResponseEventArgs>(h => vCards.VCardOperationCompleted += h);
            var answers = Events<RequestResponseEventArgs>(h => vCards.SubscribeRequestResponseReceived += h);
            vCards.SubscribeVCardList();
            Assert.False(Next(answers).HasFailed);
            // The seed's contact list holds one entry, Flat 14.
            Assert.Equal("Flat 14", Assert.Single(Next(lists).RetrievedItems).DisplayName);

            var plumber = new VCard { DisplayName = "Plumber", CallNumber = "0301234567" };
            vCards.CreateVCard(plumber);
            Assert.False(Next(done).HasFailed);
            // Each create, modify and delete pushes a new full list; the new contact is found by
            // the Address of the same VCard object.
            Assert.Equal(VCardType.Extern, Next(lists).RetrievedItems.Single(c => c.Address == plumber.Address).Type);

            plumber.DisplayName = "Plumber (night)";
            vCards.ModifyVCard(plumber);
            Assert.False(Next(done).HasFailed);
            Assert.Contains(Next(lists).RetrievedItems, c => c.DisplayName == "Plumber (night)");

            vCards.DeleteVCard(plumber);
            Assert.False(Next(done).HasFailed);
            Assert.DoesNotContain(Next(lists).RetrievedItems, c => c.Address == plumber.Address);

            // Unsubscribing is answered through the same event as subscribing.
            vCards.UnsubscribeVCardList();
            Assert.False(Next(answers).HasFailed);
        }

        [Fact]
        public void CallRecordsAreRetrievedAndDeleted()
        {
            LogOn();
            var records = agent_.CallDetailRecordsService;
            var subscribed = Events<RequestResponseEventArgs>(h => records.SubscribeRequestResponseReceived += h);
            var retrieved = Events<ItemListRetrievedEventArgs<CallDetailRecord>>(h => records.TableRecordsRetrieved += h);
            var updates = Events<TableRecordUpdateReceivedEventArgs<CallDetailRecord>>(h => records.TableUpdateReceived += h);
            records.SubscribeTable();
            Assert.False(Next(subscribed).HasFailed);
            // Records are only requested once the subscribe answer has arrived.
            records.RetrieveTableRecords();

            var list = Next(retrieved).RetrievedItems;
            // Two seeded records, failed outgoing then accepted, and the accepted one lasted 42 s.
            Assert.Equal(new[] { CallDetailStatus.OutgoingFail, CallDetailStatus.Accepted }, list.Select(r => r.Status));
            Assert.Equal(TimeSpan.FromSeconds(42), list.Last().Length);

            var deleted = Events<RequestResponseEventArgs>(h => records.RecordDeleteResponseReceived += h);
            records.DeleteRecords(new[] { list.Last().Id });
            Assert.False(Next(deleted).HasFailed);
            // Besides the delete answer, the subscribed table pushes a Removed update for the same
            // Id.
            var removed = Next(updates);
            Assert.Equal((RecordUpdateType.Removed, list.Last().Id), (removed.UpdateType, removed.Value.Id));
            // Only the failed outgoing record is left on the server.
            Assert.Single(server_.State.GetRecords("1001", "callDetails"));
        }

        [Fact]
        public void VoicemailAttachmentIsDownloaded()
        {
            LogOn();
            var voicemail = agent_.VoiceMailRecordsService;
            var retrieved = Events<ItemListRetrievedEventArgs<VoicemailRecord>>(h => voicemail.TableRecordsRetrieved += h);
            var downloaded = Events<FileDownloadCompletedEventArgs>(h => voicemail.VoiceMailDownloadCompleted += h);
            voicemail.RetrieveTableRecords();
            var record = Assert.Single(Next(retrieved).RetrievedItems);
            // Nothing is held locally before the download, so the lookup fails.
            Assert.False(voicemail.TryGetVoiceMail(record.FileName, out _));

            voicemail.DownloadVoiceMail(record.FileName);

            Assert.False(Next(downloaded).HasFailed);
            Assert.True(voicemail.TryGetVoiceMail(record.FileName, out var content));
            // The downloaded bytes must equal the server's stored attachment.
            Assert.Equal(server_.State.GetAttachment("vm-1.wav"), content.ToArray());
        }

        [Fact]
        public void DoorOpenerIsTriggeredWithStar()
        {
            LogOn();
            var io = agent_.IoService;
            // All IO points are subscribed, and the door point is picked out of the list.
            var door = Subscribe(io, "S1/door1/door");

            // The door is set without a value; the server is expected to push true and count one
            // trigger.
            Assert.True(Set(io, "S1/door1/door", () => io.SetStatePoint(door), true));
            Assert.Equal(1, server_.State.GetTriggerCount("S1/door1/door"));
        }

        [Fact]
        public void DoNotDisturbIsSwitched() => SwitchAndSeeThePush(agent_.DoNotDisturbService, "S1/1001/dnd", true);

        [Fact]
        public void CallReroutingIsSet() => SwitchAndSeeThePush(agent_.RedirectionService, "S1/1001/redir", "S1/1002,20,true");

        [Fact]
        public void AutomationPointIsSwitched() => SwitchAndSeeThePush(agent_.IoService, "S1/garden/light1", true);

        [Fact]
        public void CameraListAndVideoStartAndStop()
        {
            LogOn();
            var video = agent_.VideoService;
            var cameras = Events<ItemListRetrievedEventArgs<VideoCamera>>(h => video.CameraListRetrieved += h);
            var updates = Events<CameraListUpdateReceivedEventArgs>(h => video.CameraListUpdateReceived += h);
            var answers = Events<RequestResponseEventArgs>(h => video.VideoRequestResponseReceived += h);
            video.SubscribeCameraList();
            var camera = Assert.Single(Next(cameras).RetrievedItems);
            // The seeded camera is idle, and its first resolution is 352 pixels wide.
            Assert.Equal(("cam-door1", "Main entrance", CameraStatus.Idle, 352), (camera.EntityId, camera.DisplayName, camera.Status, camera.Resolutions[0].Width));

            // Asks for the stream to be sent to loopback port 20000; the server keeps that as the
            // stream's recipient port.
            video.RequestVideoStart("cam-door1", IPAddress.Loopback, 20000, camera.Resolutions[0]);
            Assert.False(Next(answers).HasFailed);
            var streaming = Next(updates).Camera;
            // Once the stream starts, the camera update shows it online with a single local
            // endpoint.
            Assert.Equal((CameraStatus.Online, EndPointType.Local), (streaming.Status, streaming.Streams.Single().EndPoints.Single().EndPointType));
            Assert.Equal(20000, server_.State.GetStreams().Single().RecipientPort);

            video.RequestVideoStop("cam-door1");
            Assert.False(Next(answers).HasFailed);
            // Stopping removes the server's only stream.
            Assert.Empty(server_.State.GetStreams());
        }

        [Fact]
        public void PortersDeskVideoIsSentToTheCallsVideoSink()
        {
            LogOn();
            var video = agent_.VideoService;
            var answers = Events<RequestResponseEventArgs>(h => video.PortersDeskRequestResponseReceived += h);

            video.RequestStartPortersDesk("cam-door1", "1002");
            Assert.False(Next(answers).HasFailed);
            // A porter stream on the server, addressed to entity 1002.
            Assert.Equal(("porter", "1002"), (server_.State.GetStreams().Single().Kind, server_.State.GetStreams().Single().RecipientEntityId));

            video.RequestStopPortersDesk("cam-door1", "1002");
            Assert.False(Next(answers).HasFailed);
            Assert.Empty(server_.State.GetStreams());
        }

        [Fact]
        public void GrabbedPictureArrivesInTheImageMemory()
        {
            LogOn();
            var images = agent_.ImageMemoryService;
            var subscribed = Events<RequestResponseEventArgs>(h => images.SubscribeRequestResponseReceived += h);
            var triggered = Events<RequestResponseEventArgs>(h => images.ImageMemoryCreationTriggered += h);
            var added = Events<TableRecordUpdateReceivedEventArgs<ImageMemoryRecord>>(h => images.TableUpdateReceived += h);
            var downloaded = Events<FileDownloadCompletedEventArgs>(h => images.ContentDownloadCompleted += h);
            images.SubscribeTable();
            Next(subscribed);

            // True means the trigger request was sent; the server's answer and the new record
            // arrive as separate events.
            Assert.True(images.TriggerImageMemoryCreation("cam-door1"));
            Assert.False(Next(triggered).HasFailed);
            var record = Next(added);
            Assert.Equal((RecordUpdateType.Added, "cam-door1"), (record.UpdateType, record.Value.RemoteEntityId));

            images.DownloadContent(record.Value.Id, record.Value.FileName);
            Assert.False(Next(downloaded).HasFailed);
            Assert.True(images.TryGetContent(record.Value.Id, record.Value.FileName, out var picture));
            // Compared with a fixed base64 value, so any change to the served bytes breaks the
            // test.
            Assert.Equal(Convert.FromBase64String("/9j/4AAQSkZJRg=="), picture.ToArray());
        }

        private IWebSocketUserAgent CreateAgent(BlockingCollection<ConnectionStateChangedEventArgs> states)
        {
            // A kernel per agent keeps agents independent, as the duplicate-session test needs;
            // extensions are off, so every module is listed here.
            var kernel = new StandardKernel(new NinjectSettings { LoadExtensions = false }, new NLogModule(), new FuncModule(), new WebSocketNInjectModule());
            kernel.Bind<IClientWebSocket>().ToMethod(ctx =>
            {
                // The URI is the one the client passes when it asks the kernel for a socket; only
                // its port is changed.
                var uri = (Uri)ctx.Parameters.Single(p => p.Value is Uri).Value;
                // Port 3123 goes to the TLS port, and any other port, 3122 for example, goes to
                // the plain one.
                return new WatsonWebSocketClient(new UriBuilder(uri) { Port = uri.Port == 3123 ? server_.TlsPort : server_.Port }.Uri);
            });
            var agent = kernel.Get<IWebSocketUserAgent>();
            // Hooked before any connect, so no state change is missed.
            agent.ConnectionServiceService.ConnectionStateChanged += (s, e) => states.Add(e);
            return agent;
        }

        private void LogOn(bool useTls = false) => LogOn(agent_, states_, useTls);

        private static void LogOn(IWebSocketUserAgent agent, BlockingCollection<ConnectionStateChangedEventArgs> states, bool useTls = false)
        {
            Assert.True(agent.ConnectionServiceService.TryConnect("flat12", "secret", IPAddress.Loopback, useTls));
            // Reaching Authentication is treated as being logged on; the Connecting states before
            // it are skipped.
            Assert.Equal(ConnectionState.Authentication, Next(states, e => e.ConnectionState != ConnectionState.Connecting).ConnectionState);
        }

        /// <summary>Lists the service's points, subscribes them and returns the one at address.</summary>
        private static T Subscribe<T, TU>(IStatePointBaseService<T, TU> service, string address) where T : StatePointBase
        {
            // Both collectors exist before the list request, so no answer is lost.
            var lists = Events<ItemListRetrievedEventArgs<T>>(h => service.StatePointListRetrieved += h);
            var subscribed = Events<RequestResponseEventArgs>(h => service.SubscribeRequestResponseReceived += h);
            service.RetrieveStatePointList();
            var points = Next(lists).RetrievedItems;
            // Every listed point is subscribed, not only the one that is returned.
            service.SubscribeStatePoints(points.Select(p => p.Address).ToArray());
            Assert.False(Next(subscribed).HasFailed);
            return points.Single(p => p.Address == address);
        }

        /// <summary>Sends a set and tells whether the server confirmed it and pushed the point with the expected value.</summary>
        private static bool Set<T, TU>(IStatePointBaseService<T, TU> service, string address, Func<Guid> set, TU expected) where T : StatePointBase
        {
            // Created before set() runs, so the answer and the push are captured whatever order
            // they arrive in.
            var answers = Events<RequestResponseEventArgs>(h => service.StatePointSetResponseReceived += h);
            var updates = Events<ListUpdateReceivedEventArgs<StatePointUpdate<TU>>>(h => service.StatePointUpdatesReceived += h);
            set();
            // Waits for the push first; the set answer may already be waiting in its collection by
            // then.
            var pushed = Next(updates, e => e.List.Any(u => u.Address == address && Equals(u.Value, expected)));
            // Next throws TimeoutException when nothing matches, so a missing push fails the test
            // through the exception.
            return !Next(answers).HasFailed && pushed != null;
        }

        private void SwitchAndSeeThePush<T, TU>(IStatePointBaseService<T, TU> service, string address, TU value) where T : StatePointBase
        {
            LogOn();
            var point = Subscribe(service, address);

            Assert.True(Set(service, address, () => service.SetStatePoint(point, value), value));
            // The server's stored value must serialize to the same JSON as the value that was
            // sent: true becomes true, and a string becomes the quoted string.
            Assert.Equal(JsonValue.Create(value)!.ToJsonString(), server_.State.GetStatePointValue(address)!.ToJsonString());
        }

        /// <summary>
        /// The handler is never removed, so the collection keeps filling for as long as the service
        /// lives.
        /// </summary>
        private static BlockingCollection<T> Events<T>(Action<EventHandler<T>> subscribe)
        {
            var received = new BlockingCollection<T>();
            subscribe((sender, e) => received.Add(e));
            return received;
        }

        /// <summary>The next received item that matches; fails after 10 s without one.</summary>
        private static T Next<T>(BlockingCollection<T> received, Func<T, bool> match = null)
        {
            // The deadline is fixed once: if a non-matching item arrives after 3 s, the next wait
            // is only about 7 s.
            var end = DateTime.UtcNow.AddSeconds(10);
            // Math.Max keeps the timeout from going negative after the deadline, so TryTake just
            // checks once for an item already queued.
            while (received.TryTake(out var item, TimeSpan.FromTicks(Math.Max(0, (end - DateTime.UtcNow).Ticks))))
            {
                // Items that do not match are dropped for good.
                if (match == null || match(item))
                {
                    return item;
                }
            }

            throw new TimeoutException($"No {typeof(T).Name} within 10 s");
        }
    }
}
