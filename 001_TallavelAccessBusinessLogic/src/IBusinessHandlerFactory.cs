/*
 * Single place to obtain every business handler and service by its interface. Each member is a
 * parameterless Create method, so callers never name a concrete class. RingtoneHandler, for
 * example, takes this factory in its constructor and gets its settings handler from it.
 */
using Ninject;
using Ninject.Extensions.Factory;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.CallHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.FavoriteHandling;
using Tallavel.Access.BusinessLogic.FileHandling;
using Tallavel.Access.BusinessLogic.HeadsetHandling;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.BusinessLogic.MessagingHandling;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.Services;
using Tallavel.Access.BusinessLogic.StatePointHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.BusinessLogic.UpdateHandling;
using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.BusinessLogic.VideoStreamHandling;

namespace Tallavel.Access.BusinessLogic
{
    public interface IBusinessHandlerFactory
    {
        /// <summary>
        /// The result is typed IRingtoneHandler, which does not extend IDisposable, so disposing
        /// the RingtoneHandler behind it needs a cast.
        /// </summary>
        IRingtoneHandler CreateRingtoneHandler();

        ISystemSoundHandler CreateSystemSoundHandler();

        ICallHandler CreateCallHandler();

        ISettingsHandler CreateSettingsHandler();

        IScreenSaverHandler CreateScreenSaverHandler();

        IContactHandler CreateContactHandler();

        IDoormaticHandler CreateDoormaticHandler();

        IFavoriteHandler CreateFavoriteHandler();

        /// <summary>
        /// IFileHandler, like the handler returned by CreateVoicemailAudioHandler, extends
        /// IDisposable.
        /// </summary>
        IFileHandler CreateFileHandler();

        IHeadsetHandler CreateHeadsetHandler();

        IJournalHandler CreateJournalHandler();

        IMessagingHandler CreateMessagingHandler();

        IRedirectionHandler CreateRedirectionHandler();

        /// <summary>
        /// Qualified by namespace because this file has no using directive for SessionHandling.
        /// </summary>
        SessionHandling.ISessionHandler CreateSessionHandler();

        IStatePointHandler CreateStatePointHandler();

        ISubscriptionHandler CreateSubscriptionHandler();

        IUpdateHandler CreateUpdateHandler();

        ICameraHandler CreateCameraHandler();

        IVoicemailAudioHandler CreateVoicemailAudioHandler();

        IDoNotDisturbHandler CreateDoNotDisturbHandler();

        ITimeoutService CreateTimeoutService();

        IVideoStreamHandler CreateVideoStreamHandler();

        IHandlerInteractivityService CreateHandlerInteractivityService();
    }
}
