/*
 * Ninject generates the implementation of this factory through the ToFactory binding.
 */
using Tallavel.Access.Client.Handler.ClientModeHandler;

namespace Tallavel.Access.Client.Handler
{
    public interface IClientHandlerFactory
    {
        IClientModeHandler CreateClientModeHandler();
    }
}
