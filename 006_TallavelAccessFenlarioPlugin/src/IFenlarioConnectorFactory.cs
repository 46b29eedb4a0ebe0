/*
 * Factory whose implementation Ninject generates through the ToFactory binding.
 */
using Ninject;

namespace Tallavel.Access.FenlarioPlugin
{
    public interface IFenlarioConnectorFactory
    {
        IFenlarioConnector CreateFenlarioConnector(string fenlarioClientId = "FENLARIO_CLIENT_ID");
    }
}
