/*
 * Declares tracking of subscription addresses, with separate add and remove calls for system
 * subscriptions. Single calls return a bool, and batch calls take and return a string array.
 */
namespace Tallavel.Access.DomainLogic.Services.SubscriptionTracking;

public interface ISubscriptionTrackingService {

    void Initialize();

    bool AddSystemSubscription(string subscription);

    bool RemoveSystemSubscription(string subscription);

    string[] AddSubscriptions(string[] subscriptions);

    bool AddSubscription(string address);

    string[] RemoveSubscriptions(string[] subscriptions);

    bool RemoveSubscription(string subscription);
}
