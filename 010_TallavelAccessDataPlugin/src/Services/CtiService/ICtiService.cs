/*
 * Dials a number on behalf of a given AccessUser, and exposes both the user list and a single
 * user.
 */
using Tallavel.Access.DataPlugin.Services.ConnectionService;
using JetBrains.Annotations;

namespace Tallavel.Access.DataPlugin.Services.CtiService
{
    public interface ICtiService
    {
        AccessUser[] AccessUsers { get; }
        AccessUser AccessUser { get; }
        void Dial([NotNull] AccessUser accessUser, string numberToDial);
    }
}
