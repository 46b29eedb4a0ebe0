/*
 * Contract for switching the screen saver off and on again.
 */
namespace Tallavel.Access.BusinessLogic.ConfigurationHandling
{
    public interface IScreenSaverHandler
    {
        void DisableScreenSaver();

        void EnableScreenSaver();
    }
}
