/*
 * Builds and owns one business handler per handler interface for a session, creating each through
 * IHandlerFactory with the WebSocket and SIP user agents it needs. The handlers are kept in a
 * dictionary keyed by interface type. Typed getters look handlers up by that type, while
 * Initialize and CleanUp forward to every stored handler. The porter functions handler is created
 * and returned only when the application runs as a porter app.
 */
using System;
using System.Collections.Generic;
using Ninject.Extensions.Logging;
using Tallavel.Access.DomainLogic.ComponentModel;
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
using Tallavel.Access.WebSocketModule;
using Tallavel.SIP.Client;

namespace Tallavel.Access.DomainLogic.Controller
{
    internal class SessionContainer : LoggingBase, ISessionContainer
    {
        public SessionContainer(
            ILogger logger,
            AppCommons appCommons, 
            SharedData sharedData, 
            IWebSocketUserAgent webSocketUserAgent, 
            ISipUserAgent sipUserAgent,
            IHandlerFactory businessHandlerFactory) : base(logger)
        {
            AppCommons = appCommons;
            SharedData = sharedData;
            
            // Each factory result is cast to IBaseHandler so all handlers can be initialized and
            // cleaned up in the same way. A result that does not implement IBaseHandler makes the
            // cast throw InvalidCastException, and adding the same key twice throws
            // ArgumentException.
            handlerDictionary_.Add(typeof(IAccessSessionHandler),
                (IBaseHandler)businessHandlerFactory.CreateAccessSessionHandler(webSocketUserAgent, sipUserAgent));
            
            handlerDictionary_.Add(typeof(IAutomationHandler),
                (IBaseHandler)businessHandlerFactory.CreateAutomationHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(IAudioReplayHandler),
                (IBaseHandler)businessHandlerFactory.CreateAudioReplayHandler());

            handlerDictionary_.Add(typeof(IAwayHandler),
                (IBaseHandler)businessHandlerFactory.CreateAwayHandler(webSocketUserAgent));
            
            handlerDictionary_.Add(typeof(ICallDetailRecordHandler),
                (IBaseHandler)businessHandlerFactory.CreateCallDetailRecordHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(ICallHandler), 
                (IBaseHandler)businessHandlerFactory.CreateCallHandler(webSocketUserAgent, sipUserAgent));

            handlerDictionary_.Add(typeof(ICallReroutingHandler), 
                (IBaseHandler)businessHandlerFactory.CreateCallReroutingHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(ICameraHandler), 
                (IBaseHandler)businessHandlerFactory.CreateCameraHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(IDoorFunctionHandler),
                (IBaseHandler) businessHandlerFactory.CreateDoorFunctionHandler(webSocketUserAgent));
            
            handlerDictionary_.Add(typeof(IStreamHandler), 
                (IBaseHandler)businessHandlerFactory.CreateStreamHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(IVCardHandler), 
                (IBaseHandler)businessHandlerFactory.CreateVCardHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(IVoiceMailRecordHandler), 
                (IBaseHandler)businessHandlerFactory.CreateVoiceMailRecordHandler(webSocketUserAgent));

            handlerDictionary_.Add(typeof(IImageMemoryHandler), 
                (IBaseHandler)businessHandlerFactory.CreateImageMemoryHandler(webSocketUserAgent));
            
            // Without this entry, GetHandler<IPortersFunctionHandler> would throw, so
            // GetPortersFunctionHandler repeats the same AppType check.
            if (appCommons.AppType == AppType.Porter)
                handlerDictionary_.Add(typeof(IPortersFunctionHandler), 
                    (IBaseHandler)businessHandlerFactory.CreatePortersFunctionHandler(webSocketUserAgent));
        }

        public AppCommons AppCommons { get; }
        
        public SharedData SharedData { get; }

        /// <summary>
        /// Each getter throws ArgumentException from GetHandler if its type was never registered.
        /// Every type added in the constructor stays present for the lifetime of the container.
        /// </summary>
        public IAccessSessionHandler GetSessionHandler() => GetHandler<IAccessSessionHandler>();

        public IAutomationHandler GetAutomationHandler() => GetHandler<IAutomationHandler>();

        public IAudioReplayHandler GetAudioReplayHandler() => GetHandler<IAudioReplayHandler>();

        public IAwayHandler GetAwayHandler() => GetHandler<IAwayHandler>();

        public ICallDetailRecordHandler GetCallDetailRecordHandler() => GetHandler<ICallDetailRecordHandler>();

        public ICallHandler GetCallHandler() =>GetHandler<ICallHandler>();

        public ICallReroutingHandler GetCallReroutingHandler() => GetHandler<ICallReroutingHandler>();

        public ICameraHandler GetCameraHandler() => GetHandler<ICameraHandler>();

        public IDoorFunctionHandler GetDoorFunctionHandler() => GetHandler<IDoorFunctionHandler>();
        
        public IStreamHandler GetStreamHandler() => GetHandler<IStreamHandler>();


        public IVCardHandler GetVCardHandler() => GetHandler<IVCardHandler>();

        public IVoiceMailRecordHandler GetVoiceMailRecordHandler() => GetHandler<IVoiceMailRecordHandler>();

        public IImageMemoryHandler GetImageMemoryHandler() => GetHandler<IImageMemoryHandler>();

        /// <summary>
        /// For apps other than porter apps this returns null instead of throwing, so callers must
        /// check the result.
        /// </summary>
        public IPortersFunctionHandler GetPortersFunctionHandler()
        {
            if (AppCommons.AppType == AppType.Porter)
                return GetHandler<IPortersFunctionHandler>();

            return null;
        }

        public void Initialize()
        {
            // Dictionary enumeration order is not guaranteed, so handlers must not rely on being
            // initialized, or cleaned up, before one another.
            foreach (var handler in handlerDictionary_.Values) 
                handler.Initialize();
        }

        public void CleanUp()
        {
            // Handlers stay in the dictionary after cleanup, so Initialize can be called again on
            // the same instances.
            foreach (var handler in handlerDictionary_.Values) 
                handler.CleanUp();
        }
        
        private T GetHandler<T>() where T : class
        {
            var key = typeof(T);
            // The "as T" cast gives null only if the stored handler does not implement T. The
            // constructor stores each handler under the interface it was created for.
            if (handlerDictionary_.ContainsKey(key))
                return handlerDictionary_[key] as T;

            throw new ArgumentException($"Handler of type [{key}] not found");
        }

        /// <summary>
        /// Field initializers run before the base constructor, so the dictionary already exists
        /// when the constructor body fills it.
        /// </summary>
        private readonly Dictionary<Type, IBaseHandler> handlerDictionary_ = new Dictionary<Type, IBaseHandler>();
    }
}
