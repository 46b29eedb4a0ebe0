/*
 * Adapts the active call area for the widget. When the page opens with calls present and none
 * selected, it selects one, preferring a call in conversation, then an incoming call, then a held
 * call. It reports drag-and-drop as disallowed and maps the configured widget height to a size
 * index for the view. A SettingsChangedMessage subscription, made in the constructor and removed
 * in PageClosing, re-raises both properties whenever settings change.
 */
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.ViewModels.ActiveCallArea;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Client.ViewModels.Widget
{
    public sealed class ClientWidgetActiveCallAreaViewModel : ClientActiveCallAreaViewModel
    {
        private readonly IMessageManager messageManager_;

        public ClientWidgetActiveCallAreaViewModel(ILogger logger, AppCommons appCommons, SessionData sessionData, SharedData sharedData, Dispatcher dispatcher, IMessageManager messageManager, ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
            : base(logger, appCommons, sessionData, sharedData, dispatcher, messageManager, sessionContainer, contextMenuFactory)
        {
            messageManager_ = messageManager;

            // Subscribed with this instance as the key, which is what the Unsubscribe call in
            // PageClosing uses to remove it.
            messageManager_.Subscribe<SettingsChangedMessage>
            (
                this, message =>
                {
                    OnPropertyChanged(nameof(DropIsAllowed));
                    OnPropertyChanged(nameof(WidgetSizeType));
                }
            );
        }

        /// <summary>
        /// Constant false, but it is still re-raised on settings changes so that bindings re-read
        /// it.
        /// </summary>
        public bool DropIsAllowed => false;

        public int WidgetSizeType
        {
            get
            {
                // Height 236 maps to 0, 300 to 1 and 380 to 2. Any other height, for example 250,
                // falls to the default and also gives 0. The order of the cases does not matter.
                switch (SharedData.AshtSettings.WidgetSize.Height)
                {
                    case 300:
                        return 1;
                    case 236:
                        return 0;
                    default
                            :
                        return 0;
                    case 380:
                        return 2;
                }
            }
        }

        public override void PageOpening()
        {
            // The automatic selection runs only when at least one call exists and none is selected
            // yet.
            if ( CallHandler.CurrentCallList.Any() && CallHandler.SelectedCall == null )
            {
                var call = CallHandler.CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Conversation);

                // Holding is checked only after both the conversation and incoming searches find
                // nothing.
                if (call == null)
                {
                    call = CallHandler.CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Incoming);

                    if ( call == null )
                    {
                        call = CallHandler.CurrentCallList.FirstOrDefault(x => x.State == CallViewModelState.Holding);
                    }
                }

                // If every call is in some other state, the selection stays null.
                if (call != null)
                {
                    CallHandler.SelectedCall = call;
                }
            }
            else if ( CallHandler.SelectedCall != null )
            {
                // Assigns the current selection to itself, so CallHandler's setter runs again with
                // the same call on each opening.
                CallHandler.SelectedCall = CallHandler.SelectedCall;
            }

            // The selection is settled before base.PageOpening runs.
            base.PageOpening();
        }

        public override void PageClosing(bool isShutDown = false)
        {
            base.PageClosing(isShutDown);
            // The subscription is removed after the base has closed, so settings messages can
            // still raise the two properties until then.
            messageManager_?.Unsubscribe<SettingsChangedMessage>(this);
        }
    }
}
