/*
 * Main window of the application. It reacts to hide, show and close requests from a window state
 * handler, and restores a minimized window to its last state when activated. Closing is done in
 * two passes. When a confirmed close finds the session Connected, the close is cancelled, all
 * calls are closed and the session is disconnected. When the session reports Disconnected, Close
 * is queued again, and that second OnClosing pass no longer sees a Connected session.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification;
using Ninject.Extensions.Logging;
using Tallavel.Access.Concierge.ViewModels;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
// ReSharper disable InconsistentNaming

namespace Tallavel.Access.Concierge.Views.MainPages
{
    public partial class ConciergeWindowView : TallavelWindow
    {
        #region Fields

        private readonly ILogger logger_;
        private readonly IAccessSessionHandler sessionHandler_;
        private readonly ICallHandler callHandler_;
        private readonly IWindowStateHandler windowStateHandler_;
        /// <summary>
        /// The last non-minimized state, which Activate restores to. It starts as Normal, the
        /// enum's default value.
        /// </summary>
        private WindowState previousWindowState_;

        #endregion

        public ConciergeWindowView(
            ILogger logger,
            DomainLogic.Controller.ISessionContainer sessionContainer,
            IHandlerFactory handlerFactory,
            ConciergeMainWindowViewModel dataContext)
        {
            // DataContext is set before InitializeComponent, so the XAML bindings see the view
            // model from the start.
            DataContext = dataContext;

            logger_ = logger;
            sessionHandler_ = sessionContainer.GetSessionHandler();
            callHandler_ = sessionContainer.GetCallHandler();

            this.InitializeComponent();
            // The state handler is created after InitializeComponent, and its three events are
            // wired to the handlers below.
            windowStateHandler_ = handlerFactory.CreateWindowStateHandler();
            windowStateHandler_.HideMainWindowRequested += WindowStateHandler__HideMainWindowRequested;
            windowStateHandler_.ShowMainWindowRequested += WindowStateHandler__ShowMainWindowRequested;
            windowStateHandler_.ApplicationCloseRequested +=
                WindowStateHandler__ApplicationCloseRequested;
        }

        #region Properties

        private ConciergeMainWindowViewModel ConciergeDataContext => DataContext as ConciergeMainWindowViewModel;

        #endregion

        #region Functions

        /// <summary>
        /// Restores a minimized window to Maximized unless it was Normal before minimizing. It then
        /// activates it and returns the result of base.Activate.
        /// </summary>
        public bool Activate(bool restoreIfMinimized)
        {
            if (restoreIfMinimized && WindowState == WindowState.Minimized)
            {
                WindowState = previousWindowState_ == WindowState.Normal
                    ? WindowState.Normal
                    : WindowState.Maximized;
            }
            return base.Activate();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Keeps previousWindowState_ current, so minimizing never overwrites the state that was in
        /// use before.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            // Remembers the state Activate restores a minimized window to.
            if (WindowState != WindowState.Minimized)
                previousWindowState_ = WindowState;
            base.OnStateChanged(e);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // The close is cancelled whenever DoClose returns false; CloseImmediately skips the
            // confirmation.
            var cancelClose = !(ConciergeDataContext?.CloseImmediately == true || DoClose());
            if (!cancelClose && sessionHandler_.State == SessionState.Connected)
            {
                // The close is cancelled even though it was confirmed. The window closes later,
                // from the session state handler.
                e.Cancel = true;
                callHandler_.CloseAllCalls();
                // Subscribes before calling Disconnect, so a state change raised during that call
                // is still seen.
                sessionHandler_.AccessSessionStateChanged += SessionHandler__AccessSessionStateChanged;
                sessionHandler_.Disconnect();
            }
            else
            {
                e.Cancel = cancelClose;
            }
        }

        private void SessionHandler__AccessSessionStateChanged(
            object sender,
            AccessSessionStateChangedEventArgs e)
        {
            // Only the Disconnected state acts. Close is queued on the window's dispatcher rather
            // than run inside the event handler.
            if (e.State == SessionState.Disconnected)
                Dispatcher.InvokeAsync(Close);
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// The loaded window starts the page sequence (the log-on page first).
        /// </summary>
        private void ConciergeWindowView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Does nothing if DataContext is not the window view model or the command is null.
            ConciergeDataContext?.MainWindowLoadedCommand?.Execute(null);
        }

        private void WindowStateHandler__ApplicationCloseRequested(
            object sender,
            EventArgs e)
        {
            logger_.Info("Application close has been requested!");
            // Close goes through OnClosing. Activate(true) then restores and focuses the window,
            // which stays open whenever that close was cancelled.
            Close();
            Activate(true);
        }

        private void WindowStateHandler__ShowMainWindowRequested(
            object sender,
            EventArgs e)
        {
            // Queued on the window's dispatcher. A minimized window is set to Normal here, so
            // Activate's own restore does not apply, and a previously maximized window comes back
            // Normal.
            Dispatcher.InvokeAsync(
                () =>
                    {
                        logger_.Debug("Showing of main window requested.");
                        if (WindowState == WindowState.Minimized)
                        {
                            logger_.Trace("Window is minimized.");
                            WindowState = WindowState.Normal;
                        }
                        ConciergeDataContext.RefreshAlwaysOnTop();

                        Activate(true);
                    });
        }

        private void WindowStateHandler__HideMainWindowRequested(
            object sender,
            EventArgs e)
        {
            // Queued on the window's dispatcher like the show request. It only minimizes, and
            // leaves the window's visibility unchanged.
            Dispatcher.InvokeAsync(
                () =>
                    {
                        logger_.Debug("Hiding of main window requested.");
                        // Avoid minimizing twice
                        if (WindowState == WindowState.Minimized)
                            return;

                        WindowState = WindowState.Minimized;
                    });
        }

        #endregion
    }
}
