/*
 * Runs the data plug-in's connection, subscription, record, state point and file services against
 * an AccessServerHost seeded from Seed, with one server and one kernel per test instance. The
 * kernel's extension scan loads the plug-in's modules, and two extra bindings route its web socket
 * to the server's free port. Each test logs on through LogOn, then hooks service events into a
 * TaskCompletionSource or BlockingCollection and reads them through Wait or Take, which fail the
 * test after 10 s without an answer. Dispose stops the server.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Threading.Tasks;
using AccessServerHost = AccessServer.AccessServerHost;
using Ninject;
using Tallavel.Access.DataPlugin.AccessMessages;
using Tallavel.Access.DataPlugin.Entities;
using Tallavel.Access.DataPlugin.Entities.Record;
using Tallavel.Access.DataPlugin.Entities.StatePoint;
using Tallavel.Access.DataPlugin.EventAggregator;
using Tallavel.Access.DataPlugin.EventAggregator.Messages;
using Tallavel.Access.DataPlugin.Infrastructure;
using Tallavel.Access.DataPlugin.Services;
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using Tallavel.Access.DataPlugin.Services.FileService;
using Tallavel.Access.DataPlugin.Services.RecordService;
using Tallavel.Access.DataPlugin.Services.StatePointService;
using Tallavel.Access.DataPlugin.Services.SubscriptionService;
using Tallavel.Access.DataPlugin.Services.TableSubscriptionService;
using Xunit;

namespace Tallavel.Access.Tests.DataPlugin
{
    /// <summary>
    /// Wraps the server's port in its own type so a constant binding can hand it to
    /// FreePortWebSocket's constructor.
    /// </summary>
    public sealed record ServerPort(int Port);

    /// <summary>The plug-in dials the fixed port 3122; this socket dials the stand-in's free port instead.</summary>
    public class FreePortWebSocket : Web4NetWebSocketWrapper
    {
        /// <summary>
        /// UriBuilder swaps only the port and keeps scheme, host and path, so a connection string
        /// ending in host:3122 becomes host:server.Port.
        /// </summary>
        public FreePortWebSocket(string connectionString, string subProtocol, SslProtocols sslProtocols, int receiveBufferSizeModifier, ServerPort server)
            : base(new UriBuilder(connectionString) { Port = server.Port }.Uri.ToString(), subProtocol, sslProtocols, receiveBufferSizeModifier)
        {
        }
    }

    /// <summary>The old generation's data plug-in (010) against the stand-in server.</summary>
    public sealed class DataPluginServerTests : IDisposable
    {
        /// <summary>
        /// One account, flat7 with entity 1007, plus three state points under S1/1007, one contact
        /// and one voicemail row whose file vm7.wav the download tests fetch; vm8.wav is absent.
        /// </summary>
        private const string Seed = """
            { "users": [ { "account": "flat7", "password": "pw7", "info": { "entityId": "1007", "name": "Flat 7", "class": "asht",
                  "addressBook": "rw", "callnumber": "7", "presenceAddress": "S1/1007/presence", "dndAddress": "S1/1007/dnd", "redirAddress": "S1/1007/redir" } } ],
              "statePoints": [
                { "address": "S1/1007/presence", "type": "PRESENCE", "label": "Flat 7", "rights": "r", "value": "Idle" },
                { "address": "S1/1007/dnd", "type": "BOOL", "label": "Do not disturb", "rights": "rw", "value": false },
                { "address": "S1/1007/redir", "type": "REDIR", "label": "Rerouting", "rights": "rw", "value": "" } ],
              "contacts": [ { "address": "S1/1007/presence", "label": "Flat 7", "callnumber": "7", "type": "intern" } ],
              "tables": { "1007": { "voicemail": [ { "remoteName": "Flat 9", "remotePhoneNumber": "9", "file": "vm7.wav", "fileLength": 1, "content": "UklGRg==" } ] } } }
            """;

        private readonly AccessServerHost server_ = AccessServerHost.Start(Seed);
        private readonly IKernel kernel_;
        private readonly IConnectionService connection_;
        /// <summary>
        /// Shared by LogOn and every service call; a successful Connect fills EntityId,
        /// DoormaticAddress and AllowAddressBookEdit on this same object.
        /// </summary>
        private readonly AccessUser user_ = new AccessUser { UserName = "flat7", Password = "pw7", Server = IPAddress.Loopback };

        public DataPluginServerTests()
        {
            // Composed as ValteTo's MasterKernelProvider does it: the kernel's scan loads the plug-in's modules.
            kernel_ = new StandardKernel(new NinjectSettings { ExtensionSearchPatterns = new[] { "Ninject.Extensions.Logging.NLog4.dll", "Tallavel.Access.DataPlugin.dll" } });
            // FreePortWebSocket takes its port from this binding; without the IWebSocket binding
            // below, the plug-in would dial 3122, where no server listens.
            kernel_.Bind<ServerPort>().ToConstant(new ServerPort(server_.Port));
            kernel_.Bind<IWebSocket>().To<FreePortWebSocket>();
            // Resolved once per test; LogOn attaches its handlers to this instance and never
            // detaches them.
            connection_ = kernel_.Get<IConnectionService>();
        }

        /// <summary>
        /// Blocks until the server has stopped, so the next test's server starts on a fresh port.
        /// </summary>
        public void Dispose() => server_.StopAsync().GetAwaiter().GetResult();

        [Fact]
        public void Logs_on_with_the_hashed_password_and_reads_the_client_info()
        {
            LogOn();

            Assert.Equal("1007", user_.EntityId);
            Assert.Equal("S1/1007/doormatic", user_.DoormaticAddress);
            Assert.True(user_.AllowAddressBookEdit);
            // The server records each account that logged on, so this also shows that exactly one
            // logon took place.
            Assert.Equal(new[] { "flat7" }, server_.State.LoggedOnAccounts);
        }

        [Fact]
        public void Wrong_password_is_refused()
        {
            // Differs from the seed's pw7, so the server refuses the logon.
            user_.Password = "pw8";
            var failed = new TaskCompletionSource<ConnectionFailedCause>();
            // TrySetResult keeps only the first cause if several failures are raised.
            connection_.ConnectionFailed += (_, e) => failed.TrySetResult(e.Cause);

            connection_.Connect(user_);

            Assert.Equal(ConnectionFailedCause.InvalidCredentials, Wait(failed));
            Assert.False(user_.IsConnected);
        }

        [Fact]
        public void System_subscriptions_deliver_the_state_points_and_contacts_and_then_their_changes()
        {
            LogOn();
            var subscriptions = kernel_.Get<ISubscriptionService>();
            var tables = kernel_.Get<ITableSubscriptionService>();
            // A BlockingCollection because the dnd point reports three values in turn (false,
            // true, false); presence and contacts are awaited once, so TrySetResult drops any
            // later reports.
            var dnd = new BlockingCollection<bool>();
            var presence = new TaskCompletionSource<ServerContactStatus>();
            var contacts = new TaskCompletionSource<ContactDto[]>();
            var added = new TaskCompletionSource<bool>();
            subscriptions.DndStatePointChanged += (_, e) => dnd.Add(e.Content.Value);
            var thrown = false;
            // Throws only on the first true value; the false at 210 still arriving shows the
            // update loop went on.
            subscriptions.DndStatePointChanged += (_, e) => { if (e.Content.Value && !thrown) { thrown = true; throw new InvalidOperationException("listener fault"); } };
            subscriptions.PresenceStatePointChanged += (_, e) => presence.TrySetResult(e.Content.Value);
            tables.ContactListUpdated += (_, e) => contacts.TrySetResult(e.Content);
            tables.SystemSubscriptionChanged += (_, e) => { if (e.State == SystemSubscriptionState.Added) added.TrySetResult(true); };

            subscriptions.AddSystemSubscriptions();
            tables.AddSystemSubscriptions(user_);

            // The seed's initial dnd value is false.
            Assert.False(Take(dnd));
            Assert.Equal(ServerContactStatus.Idle, Wait(presence));
            Assert.Equal("Flat 7", Wait(contacts).Single().DisplayName);
            Assert.True(Wait(added));
            // Changing the value on the server side pushes the new value to the subscription
            // without any client request.
            server_.State.SetStatePointValue("S1/1007/dnd", true);
            Assert.True(Take(dnd));

            // A listener that threw does not end the update loop.
            server_.State.SetStatePointValue("S1/1007/dnd", false);
            Assert.False(Take(dnd));
        }

        [Fact]
        public void Contact_is_added_and_removed()
        {
            LogOn();
            var tables = kernel_.Get<ITableSubscriptionService>();
            var records = kernel_.Get<IRecordsService>();
            var lists = new BlockingCollection<ContactDto[]>();
            tables.ContactListUpdated += (_, e) => lists.Add(e.Content);
            tables.AddContactListSubscription(user_);
            // Consumes the initial list, so the next Take sees the list after AddContact.
            Take(lists);

            records.AddContact(new ContactDto { SystemId = user_.Id, DisplayName = "Plumber", CallNumber = "0301234", ContactType = ServerContactType.Extern });
            // Single fails if Plumber is missing or appears twice.
            var plumber = Take(lists).Single(c => c.DisplayName == "Plumber");
            records.DeleteContact(plumber);

            Assert.DoesNotContain(Take(lists), c => c.DisplayName == "Plumber");
        }

        [Fact]
        public void State_point_is_set()
        {
            LogOn();
            var statePoints = kernel_.Get<IStatePointService>();
            var executed = new TaskCompletionSource<GenericResultEventArgs<StatePointBaseDto>>();
            statePoints.SetStatePointExecuted += (_, e) => executed.TrySetResult(e);

            statePoints.SetStatePoint(user_, new StatePointDto<bool> { Address = "S1/1007/dnd", Value = true });

            Assert.True(Wait(executed).IsValid);
            // Reads the value back from the server, not from the client's event.
            Assert.True((bool)server_.State.GetStatePointValue("S1/1007/dnd"));
        }

        [Fact]
        public void Voicemail_attachment_is_fetched()
        {
            var completed = Download("vm7.wav");

            Assert.Equal(UserTable.Voicemail, completed.Source);
            // The downloaded bytes must equal the seed's base64 content decoded.
            Assert.Equal(Convert.FromBase64String("UklGRg=="), completed.Content.ToArray());
        }

        [Fact]
        public void Missing_attachment_is_a_failed_download()
        {
            Assert.True(Download("vm8.wav").HasFailed);
        }

        [Fact]
        public void Download_after_one_requested_offline_is_answered()
        {
            // Registers the user without connecting, so this request is sent before any logon;
            // Download then logs on and needs the later request answered.
            connection_.AddAccessUser(user_);
            kernel_.Get<IFileService>().DownloadFile(user_, UserTable.Voicemail, "vm7.wav");

            Assert.False(Download("vm7.wav").HasFailed);
        }

        [Fact]
        public void Download_reply_after_its_wait_ran_out_is_ignored()
        {
            // The first download logs on and gets the file service running before the counter is
            // hooked.
            Assert.False(Download("vm7.wav").HasFailed);
            var completed = 0;
            kernel_.Get<IFileService>().DownloadFileCompleted += (_, _) => completed++;

            // A reply to a request no longer waited for (its 15 s ran out) carries that request's guid.
            var late = FileServiceMessage.Create(MetaCommand.Table__Get_Attachment, user_.Id,
                $$"""{ "meta": { "guid": "{{Guid.NewGuid()}}", "status": 200 }, "data": "UklGRg==" }""");
            // Published synchronously, so any handler has already run when the count is checked.
            kernel_.Get<IMessageAggregator>().Publish(late, synchronously: true);

            Assert.Equal(0, completed);
        }

        private FileCompletedEventArgs Download(string file)
        {
            // Each call logs on again and adds another completion handler, so the helper is meant
            // to be called once per test.
            LogOn();
            var files = kernel_.Get<IFileService>();
            var completed = new TaskCompletionSource<FileCompletedEventArgs>();
            files.DownloadFileCompleted += (_, e) => completed.TrySetResult(e);
            files.DownloadFile(user_, UserTable.Voicemail, file);
            return Wait(completed);
        }

        private void LogOn()
        {
            var connected = new TaskCompletionSource<bool>();
            connection_.ConnectionSuccessful += (_, _) => connected.TrySetResult(true);
            // A failed logon faults the task; Wait then throws, and the test fails with the
            // cause's name.
            connection_.ConnectionFailed += (_, e) => connected.TrySetException(new InvalidOperationException(e.Cause.ToString()));
            connection_.Connect(user_);
            Assert.True(Wait(connected));
        }

        private static T Wait<T>(TaskCompletionSource<T> source)
        {
            // After a successful wait, Result does not block; a faulted task throws from the Wait
            // call itself.
            Assert.True(source.Task.Wait(TimeSpan.FromSeconds(10)), "no answer within 10 s");
            return source.Task.Result;
        }

        private static T Take<T>(BlockingCollection<T> items)
        {
            // TryTake removes the item, so successive calls see values in arrival order.
            Assert.True(items.TryTake(out var item, TimeSpan.FromSeconds(10)), "no answer within 10 s");
            return item;
        }
    }
}
