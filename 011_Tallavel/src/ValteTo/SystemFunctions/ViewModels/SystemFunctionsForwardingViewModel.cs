/*
 * Shows the current user's call redirection as one page of the system functions screen. When the
 * page opens, InitForwardingViewModel asks the redirection handler for the master session's
 * redirection. If none comes back it uses a read-only empty one, labels it with the session's
 * display name and subscribes to automation updates for its address. CleanUpForwardingViewModel
 * removes that subscription for the same address and type. The session handler made in the
 * constructor supplies the session id, redirection address and label.
 */
using System;
using System.Windows.Input;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.RedirectionHandling;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.BusinessLogic.SubscriptionHandling;
using Tallavel.Access.Commons.SystemFunctions.ViewModels;
using Tallavel.Access.Logging;

namespace ValteTo.SystemFunctions.ViewModels
{
    public class SystemFunctionsForwardingViewModel : SystemFunctionsRedirectionViewModel
    {
        private readonly ISessionHandler sessionHandler;

        public SystemFunctionsForwardingViewModel(AppCommons appCommons, IBusinessHandlerFactory businessHandlerFactory)
            : base(appCommons, businessHandlerFactory)
        {
            // The base constructor has already received the factory by the time this check runs.
            if (businessHandlerFactory == null)
            {
                throw new ArgumentNullException(nameof(businessHandlerFactory));
            }

            this.sessionHandler = businessHandlerFactory.CreateSessionHandler();

            this.RowDoubleClickCommand = null;     //Deactivated for this view

            this.ContextActionsOpeningCommand = null;           //Deactivated for this view
        }

        public override string DisplayName => "SystemFunctionsForwardingViewModel";

        public ICommand RowDoubleClickCommand { get; }      //Deactivated for this view

        public ICommand ContextActionsOpeningCommand { get; }                       //Deactivated for this view

        public override void PageWillBeOpened()
        {
            this.IsBusy = true;
            base.PageWillBeOpened();

            // This async void method is not awaited, so control comes back here at its first await
            // and the rest runs once the redirection arrives.
            this.InitForwardingViewModel();

            this.IsBusy = false;
        }

        private void CleanUpForwardingViewModel()
        {
            if (this.SelectedRedirection == null || string.IsNullOrEmpty(this.SelectedRedirection.Address))
            {
                return;
            }

            this.SubscriptionHandler.Unsubscribe(
                this.SelectedRedirection.Address,
                SubscriptionType.Automation);
        }

        private async void InitForwardingViewModel()
        {
            this.Logger.Info("Loading redirection of current user.");
            var redirection = await this.RedirectionHandler.GetRedirection(
                this.sessionHandler.MasterSession.Id,
                this.sessionHandler.MasterSession.RedirAddress);
            // A null result becomes a read-only empty redirection, so the bindings always have an
            // object to show.
            if (redirection == null)
            {
                redirection = new RedirectionViewModel { IsReadOnly = true };
            }

            redirection.CanVoicemail = true;
            redirection.Label = this.sessionHandler.MasterSession.DisplayName;
            this.SelectedRedirection = redirection;

            // Only a non-empty address is subscribed, which matches the check in
            // CleanUpForwardingViewModel.
            if (!string.IsNullOrEmpty(this.SelectedRedirection.Address))
            {
                this.SubscriptionHandler.Subscribe(
                    this.SelectedRedirection.Address,
                    SubscriptionType.Automation);
            }

            // Raised by name so that bindings to these properties read them again after
            // SelectedRedirection changes.
            this.OnPropertyChanged("RedirectionTarget");
            this.OnPropertyChanged("DisplayName");
            this.OnPropertyChanged("IsActivated");
            this.OnPropertyChanged("CanChange");
        }
    }
}
