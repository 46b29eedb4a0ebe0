/*
 * The main page shown inside the widget window. It holds an active call area and a service panel
 * created by the client factory. Page opening and closing go to the base class first and then to
 * both children.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.ViewModels.Widget;
using Tallavel.Access.Client.ViewModels.Workbench;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.DomainLogic.Miscellaneous;
using System.Windows.Threading;

namespace Tallavel.Access.Client.ViewModels.Widget
{
    public sealed class ClientWidgetViewModel : MainPageViewModel, IClientViewChangeEnabledViewModel
    {
        public ClientWidgetViewModel(ILogger loggerParam,
                                     IAshtViewModelFactory ashtViewModelFactory,
                                     AppCommons appCommons,
                                     Dispatcher dispatcher)
            : base(loggerParam, appCommons, dispatcher)
        {
            // Both children are created once per widget page, so a new ClientWidgetViewModel also
            // brings new children.
            ActiveCallArea = ashtViewModelFactory.CreateClientWidgetActiveCallAreaViewModel();
            ServicePanel = ashtViewModelFactory.CreateClientServicePanelViewModel();

        }

        public override string DisplayName => nameof (ClientWidgetViewModel);
        public ClientWidgetActiveCallAreaViewModel ActiveCallArea { get; }
        public ClientServicePanelViewModel ServicePanel { get; }
        public ClientViewModel ClientViewModelType => ClientViewModel.WidgetViewModel;

        /// <summary>
        /// Always reports valid; no condition is checked.
        /// </summary>
        public override bool IsValid()
        {
            return true;
        }

        public override void PageOpening()
        {
            base.PageOpening();
            
            // The children open after the base page, in the order call area, then service panel.
            ActiveCallArea?.PageOpening();
            ServicePanel?.PageOpening();
        }

        /// <summary>
        /// Closing triggered from the view runs the same PageClosing as any other close.
        /// </summary>
        public void PageViewClosing()
        {
            PageClosing();
        }

        public override void PageClosing()
        {
            base.PageClosing();

            ActiveCallArea?.PageClosing();
            ServicePanel?.PageClosing();
        }
    }
}
