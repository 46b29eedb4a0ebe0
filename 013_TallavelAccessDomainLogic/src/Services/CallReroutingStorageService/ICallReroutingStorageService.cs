/*
 * Declares a store of string values for call rerouting: store a value under a key, delete it, or
 * retrieve it, each reporting through a Result.
 */
namespace Tallavel.Access.DomainLogic.Services.CallReroutingStorageService;

using Miscellaneous;

public interface ICallReroutingStorageService {

    Result StoreCallReroutingValue(string key, string value);

    Result DeleteCallReroutingValue(string callReroutingAddress);

    Result<string> RetrieveCallReroutingValue(string callReroutingAddress);
}
