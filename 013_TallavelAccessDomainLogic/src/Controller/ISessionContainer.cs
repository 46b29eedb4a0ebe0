/*
 * Gives the domain logic one object through which it reaches every handler of the session,
 * together with the session's common objects. Handlers come from Get methods rather than
 * properties. The porter's handler is the only one documented as possibly null, so code using it
 * must check first.
 */
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AudioReplayHandler;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.PortersFunctionsHandler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.VoiceMailRecordHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;

namespace Tallavel.Access.DomainLogic.Controller
{
    /// <summary>
    /// The handlers of the session, one of each; Initialize and CleanUp go to all of them.
    /// </summary>
    public interface ISessionContainer
    {
        /// <summary>
        /// AppCommons and SharedData sit beside the handlers, so a consumer holding the container
        /// reaches them without another dependency.
        /// </summary>
        AppCommons AppCommons { get; }

        SharedData SharedData { get; }

        IAccessSessionHandler GetSessionHandler();

        IAutomationHandler GetAutomationHandler();

        IAudioReplayHandler GetAudioReplayHandler();

        IAwayHandler GetAwayHandler();

        ICallDetailRecordHandler GetCallDetailRecordHandler();

        ICallHandler GetCallHandler();

        ICallReroutingHandler GetCallReroutingHandler();

        ICameraHandler GetCameraHandler();

        IDoorFunctionHandler GetDoorFunctionHandler();

        IStreamHandler GetStreamHandler();

        IVCardHandler GetVCardHandler();

        IVoiceMailRecordHandler GetVoiceMailRecordHandler();

        IImageMemoryHandler GetImageMemoryHandler();

        /// <summary>
        /// Null unless the program runs as the porter's desk.
        /// </summary>
        IPortersFunctionHandler GetPortersFunctionHandler();

        /// <summary>
        /// Initialize and CleanUp act on the whole set at once; this interface offers no way to
        /// start or clean up a single handler.
        /// </summary>
        void Initialize();

        void CleanUp();
    }
}
