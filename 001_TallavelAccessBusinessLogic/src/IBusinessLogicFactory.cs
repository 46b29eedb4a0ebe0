/*
 * Internal factory for the sessions of an AccessUser; isPrimarySession defaults to false, so only
 * callers that pass true mark a session as primary.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using SessionHandling = Tallavel.Access.BusinessLogic.SessionHandling;

namespace Tallavel.Access.BusinessLogic
{
    internal interface IBusinessLogicFactory
    {
        SessionHandling.ISession CreateSession(AccessUser accessUser, bool isPrimarySession = false);
    }
}
