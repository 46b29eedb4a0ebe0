/*
 * Each test resolves its services from a kernel built by DomainLogicStorageTests.Kernel over the
 * temp folder. The window test drives IWindowStateHandler only through call count messages sent on
 * IMessageManager, while the queue test waits on a ManualResetEventSlim and compares run order.
 * The settings password check runs only on Windows.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;
using Ninject;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;
using Tallavel.Access.DomainLogic.Services;
using Tallavel.Access.DomainLogic.Services.QueuedTimeService;
using Tallavel.Access.DomainLogic.Services.SubscriptionTracking;
using Xunit;

namespace Tallavel.Access.Tests.DomainLogic
{
    /// <summary>
    /// The domain logic services that keep no files: the timer queue, the message bus and the
    /// window state rules built on it, and the encryption of the stored password.
    /// </summary>
    public class DomainLogicServicesTests
    {
        /// <summary>
        /// A new kernel per test instance, so bus subscriptions and settings changes do not carry
        /// over between tests.
        /// </summary>
        private readonly IKernel kernel_ = DomainLogicStorageTests.Kernel(System.IO.Path.GetTempPath());

        [Fact]
        public void Queued_items_run_when_due_in_order_unless_dequeued()
        {
            var queue = kernel_.Get<IBusinessLogicServiceFactory>().CreateQueuedTimeService();
            queue.Init();
            var ran = new ConcurrentQueue<string>();
            var lastRan = new ManualResetEventSlim();

            // An item already due runs at once and does not hold up the later ones.
            queue.EnqueueItem(QueuedItem<int>.Create(4, DateTime.Now.AddMilliseconds(-10), x => ran.Enqueue(x.Key), "overdue"));
            // Items run by due time, not by the order queued: overdue at once, early at +100 ms,
            // late at +300 ms. Late is due last, so its run ends the wait.
            queue.EnqueueItem(QueuedItem<int>.Create(1, DateTime.Now.AddMilliseconds(300), x => { ran.Enqueue(x.Key); lastRan.Set(); }, "late"));
            queue.EnqueueItem(QueuedItem<int>.Create(2, DateTime.Now.AddMilliseconds(100), x => ran.Enqueue(x.Key), "early"));
            queue.EnqueueItem(QueuedItem<int>.Create(3, DateTime.Now.AddMilliseconds(150), x => ran.Enqueue(x.Key), "dropped"));
            // Dequeuing by key before its +150 ms come due keeps "dropped" from running.
            queue.DequeuedItem("dropped");

            Assert.True(lastRan.Wait(5000));
            Assert.Equal(new[] { "overdue", "early", "late" }, ran);
        }

        [Fact]
        public void Subscriptions_are_counted_and_a_key_dropped_to_zero_is_new_again()
        {
            var tracker = kernel_.Get<IBusinessLogicServiceFactory>().CreateSubscriptionTrackingService();
            tracker.Initialize();

            // Adding the key twice counts it to 2 and returns it once as new. The first remove
            // leaves 1 and returns nothing; the second reaches 0 and returns it. After that the
            // key counts as new again for single and batch calls.
            Assert.Equal(new[] { "srv/1/light" }, tracker.AddSubscriptions(new[] { "srv/1/light", "srv/1/light" }));
            Assert.Empty(tracker.RemoveSubscriptions(new[] { "srv/1/light" }));
            Assert.Equal(new[] { "srv/1/light" }, tracker.RemoveSubscriptions(new[] { "srv/1/light" }));
            Assert.True(tracker.AddSubscription("srv/1/light"));
            Assert.True(tracker.RemoveSubscription("srv/1/light"));
            Assert.Equal(new[] { "srv/1/light" }, tracker.AddSubscriptions(new[] { "srv/1/light" }));
        }

        [Fact]
        public void Messages_reach_the_subscribers_of_their_own_type_only()
        {
            var bus = kernel_.Get<IMessageManager>();
            object first = new(), second = new();
            var received = new ConcurrentQueue<object>();
            bus.Subscribe<UserCallReroutingUpdatedMessage>(first, _ => received.Enqueue(first));
            bus.Subscribe<UserCallReroutingUpdatedMessage>(second, _ => received.Enqueue(second));
            bus.Subscribe<JournalRecordUpdateMessage>(second, _ => received.Enqueue("journal"));

            // Send returns the subscribers it reached, in subscription order. The journal
            // subscription of second is not among them.
            var reached = bus.Send(UserCallReroutingUpdatedMessage.Create(this, true, false)).ToArray();
            Assert.Equal(new[] { first, second }, reached);
            Assert.Equal(new[] { first, second }, received);

            // Unsubscribing by subscriber drops all of its subscriptions, so the journal message
            // reaches no one.
            bus.Unsubscribe(second);
            Assert.Empty(bus.Send(JournalRecordUpdateMessage.Create(this, JournalSourceHandler.VoicePhone)));
            Assert.Equal(new[] { first }, bus.Send(UserCallReroutingUpdatedMessage.Create(this, false, false)));
        }

        [Fact]
        public void Window_shows_on_the_first_call_and_hides_after_the_last_only_with_auto_hide()
        {
            var bus = kernel_.Get<IMessageManager>();
            var window = kernel_.Get<IWindowStateHandler>();
            int shown = 0, hidden = 0;
            window.ShowMainWindowRequested += (_, _) => shown++;
            window.HideMainWindowRequested += (_, _) => hidden++;
            void Calls(int count) => bus.Send(CallHandlerCallListUpdatedMessage.Create(this, CallListUpdate.Updated, null, count));

            Calls(1);
            Calls(2);
            Calls(0);
            // Without AutoHide, 1 call shows, 2 asks nothing and 0 hides nothing, giving (1, 0).
            // With AutoHide, 1 and 0 add one show and one hide.
            Assert.Equal((1, 0), (shown, hidden));

            kernel_.Get<SharedData>().ApplicationSettings.AutoHide = true;
            Calls(1);
            Calls(0);
            Assert.Equal((2, 1), (shown, hidden));
        }

        [Fact]
        public void Stored_password_encryption_round_trips()
        {
            // With this 32-character key, the ciphertext must differ from the text and decrypt
            // back to it. An empty key throws ArgumentException.
            const string key = "0123456789abcdef0123456789abcdef";
            var encrypted = "s3cret".Encrypt(key, EncryptionAlgorithm.Aes);
            Assert.NotEqual("s3cret", encrypted);
            Assert.Equal("s3cret", encrypted.Decrypt(key, EncryptionAlgorithm.Aes));
            Assert.Throws<ArgumentException>(() => "s3cret".Encrypt(string.Empty));

            // The settings file's password (RSA key container, then DPAPI in memory) needs Windows.
            if (!OperatingSystem.IsWindows())
            {
                // On other systems the test ends here and passes on the AES checks alone.
                return;
            }

            var settings = new ApplicationSettings { SaveLogin = true, Password = "s3cret", ServerAddress = IPAddress.Loopback };
            var json = JsonSerializer.Serialize(settings);
            // Serialising must keep the clear password out of the JSON, and deserialising must
            // give it back along with the server address.
            Assert.DoesNotContain("s3cret", json);
            var loaded = JsonSerializer.Deserialize<ApplicationSettings>(json);
            Assert.Equal(("s3cret", IPAddress.Loopback), (loaded.Password, loaded.ServerAddress));
        }
    }
}
