/*
 * Hosts the client's main window and keeps it in step with two handlers. View-mode changes from
 * the client mode handler switch between the full window and the widget, saving and restoring the
 * position and hiding or showing the window. Window-state requests minimize, restore or close it.
 * Every close passes through OnClosing, where CheckCancelClose either cancels it (minimizing to
 * tray or raising the confirmation shown through CheckForClose) or lets it pass. A logged-in close
 * finishes in two steps: DisconnectAndClose ends calls and disconnects, and the Disconnected state
 * event then calls Close again.
 */
using Ninject;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.Client.ViewModels.MainPages;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CallHandler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;
using System;
using System.ComponentModel;
using System.Windows;
using NLogger = Ninject.Extensions.Logging.ILogger;

namespace Tallavel.Access.Client.Views.MainPages
{
  public partial class ClientMainWindowView : TallavelWindow
  {
    #region Fields (8)

    private readonly NLogger logger_;
    private readonly IClientModeHandler clientModeHandler_;
    private readonly IWindowStateHandler windowStateHandler_;
    private readonly ICallHandler callHandler_;
    private readonly DomainLogic.Handler.SessionHandler.IAccessSessionHandler sessionHandler_;
    private readonly SharedData sharedData_;

    /// <summary>
    /// Main window position saved on each switch to the widget. It stays null until the first
    /// switch, and while it is null SetLocation leaves Left and Top unchanged.
    /// </summary>
    private Point? clientDisplayLocation_;

    /// <summary>
    /// isShown_ and isHidden_ make ShowWindow and HideWindow run once per switch, so repeated
    /// requests for the same view skip the extra Show or Hide. Both start false, so the first call
    /// of either one runs.
    /// </summary>
    private bool isShown_ = false;
    private bool isHidden_ = false;

    #endregion Fields

    #region Constructors (1)

    public ClientMainWindowView(NLogger logger, ISessionContainer sessionContainer,
      Client.Handler.IClientHandlerFactory clientHandlerFactory, IHandlerFactory handlerFactory,
      SharedData sharedData, ViewModels.MainPages.ClientMainWindowViewModel dataContext)
    {
      logger_ = logger;
      sharedData_ = sharedData;

      sessionHandler_ = sessionContainer.GetSessionHandler();
      callHandler_ = sessionContainer.GetCallHandler();

      // DataContext is set before InitializeComponent so the bindings created from XAML see the
      // view model at once.
      DataContext = dataContext;
      InitializeComponent();

      clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
      clientModeHandler_.ClientModeChanged += (sender, args) =>
      {
        ClientMode = args.Item;
      };
      clientModeHandler_.ClientViewModeChanged += ClientModeHandler__ClientViewModeChanged;

      windowStateHandler_ = handlerFactory.CreateWindowStateHandler();
      windowStateHandler_.HideMainWindowRequested += WindowStateHandler__HideMainWindowRequested;
      windowStateHandler_.ShowMainWindowRequested += WindowStateHandler__ShowMainWindowRequested;
      windowStateHandler_.ApplicationCloseRequested += WindowStateHandler__ApplicationCloseRequested;

      // The inherited SetShowInTaskBar hook is routed to the view model's ShowTaskBarState, so
      // taskbar visibility always goes through that property.
      SetShowInTaskBar = (value) => ClientDataContext.ShowTaskBarState = value;

      clientDisplayLocation_ = null;
    }

    #endregion Constructors

    #region Properties (1)

    /// <summary>
    /// The setter skips unchanged values, so OnClientViewChanged and the push to the mode handler
    /// run only on a real change. It also stops the mode-changed handler, which sets back the
    /// handler's own value, from pushing it again.
    /// </summary>
    public override ClientView ClientView
    {
      get => (ClientView)GetValue(ClientViewProperty);
      set
      {
        if (ClientView == value)
          return;

        SetValue(ClientViewProperty, value);
        OnClientViewChanged();
      }
    }

    private ClientMainWindowViewModel ClientDataContext => DataContext as ClientMainWindowViewModel;

    #endregion Properties

    #region Methods (15)

    /// <summary>
    /// Sets WindowState to Normal, which also restores a minimized window, then returns the result
    /// of the base Window.Activate.
    /// </summary>
    public bool Activate(bool restoreIfMinimized)
    {
      WindowState = WindowState.Normal;
      return base.Activate();
    }

    /// <summary>
    /// The close is cancelled whenever CheckCancelClose returns true, and that decision is made
    /// before the base class raises Closing.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      e.Cancel = CheckCancelClose();
      base.OnClosing(e);
    }

    protected override void OnClientViewChanged()
    {
      clientModeHandler_.CurrentClientView = ClientView;
    }

    private void ClientMainWindowView_OnLoaded(object sender, RoutedEventArgs e)
    {
      // The loaded main window starts the page sequence (log-on or update page first).
      ClientDataContext.MainWindowLoadedCommand?.Execute(null);
    }

    /// <summary>
    /// Only the widget gets a fixed size. Min and max are both set to the configured widget size,
    /// so a size of 300×80 pins the window at exactly 300×80. Other views keep their limits.
    /// </summary>
    protected override void PrepareSize()
    {
      if (ClientView != ClientView.Widget)
        return;

      MinHeight = sharedData_.AshtSettings.WidgetSize.Height;
      MinWidth = sharedData_.AshtSettings.WidgetSize.Width;
      MaxHeight = sharedData_.AshtSettings.WidgetSize.Height;
      MaxWidth = sharedData_.AshtSettings.WidgetSize.Width;
    }

    /// <summary>
    /// The switch runs on the UI dispatcher because the handler event may arrive from another
    /// thread. Switching to Widget saves the position and then hides the window. Switching back
    /// restores the saved position before showing it.
    /// </summary>
    private void ClientModeHandler__ClientViewModeChanged(object sender, Basics.ItemEventArgs<ClientView> e)
    {
      Dispatcher.InvokeAsync(() =>
      {
        ClientView = clientModeHandler_.CurrentClientView;


        logger_.Debug("Client visibility [{0}]", Visibility);

        if (ClientView == ClientView.Widget)
        {
          logger_.Debug("Widget has been requested, showing Widget");
          SaveLocation();
          HideWindow();
        }
        else if (ClientView == ClientView.MainWindow)
        {
          logger_.Debug("MainWindow has been requested, hiding Widget");
          SetLocation();
          ShowWindow();
        }

        logger_.Debug("Client visibility [{0}]", Visibility);
      });
    }

    private void SetLocation()
    {
      if (!clientDisplayLocation_.HasValue)
      {
        return;
      }

      Left = clientDisplayLocation_.Value.X;
      Top = clientDisplayLocation_.Value.Y;
    }

    private void SaveLocation()
    {
      // FirstSwitchLocation is written only while it IsEmpty, so only the first switch fills it.
      // The coordinates are truncated to int, so a Left of 120.7 is stored as 120.
      if (sharedData_.AshtSettings.FirstSwitchLocation.IsEmpty)
      {
        sharedData_.AshtSettings.FirstSwitchLocation = new System.Drawing.Point((int)Left, (int)Top);
      }

      clientDisplayLocation_ = new Point(Left, Top);
    }

    public override void PostActionsWindowMinimized()
    {
      base.PostActionsWindowMinimized();
      // With HideFromTaskBar set, minimizing also removes the taskbar entry.
      if (sharedData_.AshtSettings.HideFromTaskBar)
      {
        ClientDataContext.ShowTaskBarState = false;
      }
    }

    private void WindowStateHandler__ShowMainWindowRequested(object sender, EventArgs e)
    {
      // Show and hide requests apply only in MainWindow view. In Widget view they are ignored, so
      // the hidden main window stays hidden.
      if (ClientView != ClientView.MainWindow)
      {
        return;
      }

      ShowMainWindow();
    }

    private void WindowStateHandler__HideMainWindowRequested(object sender, EventArgs e)
    {
      if (ClientView != ClientView.MainWindow)
      {
        return;
      }

      HideMainWindow();
    }

    /// <summary>
    /// Runs on the UI thread: it restores a minimized window, refreshes always-on-top and activates
    /// it. With HideFromTaskBar, the taskbar entry is shown while the window is restored and
    /// activated, then hidden again at the end.
    /// </summary>
    private void ShowMainWindow()
    {
      _ = Dispatcher.InvokeAsync(() =>
      {
        logger_.Debug("Showing of client main window requested.");

        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          ClientDataContext.ShowTaskBarState = true;
        }

        if (WindowState == WindowState.Minimized)
        {
          logger_.Trace("Window is minimized.");
          WindowState = WindowState.Normal;
        }

        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          ClientDataContext.ShowTaskBarState = true;
        }

        ClientDataContext.RefreshAlwaysOnTop();
        Activate(true);

        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          ClientDataContext.ShowTaskBarState = false;
        }
      });
    }

    /// <summary>
    /// Hiding here means minimizing, not Hide(), and a window that is already minimized is left as
    /// it is.
    /// </summary>
    private void HideMainWindow()
    {
      _ = Dispatcher.InvokeAsync(() =>
      {
        logger_.Debug("Hiding of client main window requested.");

        if (WindowState == WindowState.Minimized)
        {
          return;
        }

        WindowState = WindowState.Minimized;
      });
    }

    private void WindowStateHandler__ApplicationCloseRequested(object sender, EventArgs e)
    {
      logger_.Info("Application close has been requested!");

      // Close runs CheckCancelClose through OnClosing. ShowMainWindow is queued afterwards and
      // restores and activates the window, so that a confirmation raised by a cancelled close can
      // be seen.
      Close();
      ShowMainWindow();
    }

    /// <summary>
    /// This method checks if closing can be canceled or confirmed.
    /// </summary>
    /// <returns>
    /// true - if the action got cancled.
    /// false - if the action has eben confirmed.
    /// </returns>
    private bool CheckCancelClose()
    {
      // Defaults to cancel. A logged-in close never passes here: it always ends in minimizing,
      // showing the dialog or starting DisconnectAndClose, whose Disconnected handler calls Close
      // later.
      var cancelCloseAction = true;

      if (ClientDataContext.IsLoggedIn)
      {
        // Close to tray applies only in MainWindow view, when the window is not minimized and no
        // confirmation is showing. The close then becomes a minimize.
        if (clientModeHandler_.CurrentClientView == ClientView.MainWindow && sharedData_.AshtSettings.CloseToTray && WindowState != WindowState.Minimized && CheckForClose != Visibility.Visible)
        {
          logger_.Debug("Logged in: close to tray active, not closing application.");
          WindowStateHandler__HideMainWindowRequested(windowStateHandler_, EventArgs.Empty);
        }
        else if (sharedData_.ApplicationSettings.CloseImmediately)
        {
          logger_.Debug("Logged in: immediate close has been requested.");
          DisconnectAndClose();
        }
        else
        {
          // The confirmation belongs to the main window, so a widget is switched back to the main
          // window first.
          if (clientModeHandler_.CurrentClientView == ClientView.Widget)
          {
            clientModeHandler_.CurrentClientView = ClientView.MainWindow;
          }

          // Two-step confirmation: the first close makes CheckForClose Visible, and a second close
          // while it is visible counts as confirmed.
          if (CheckForClose != Visibility.Visible)
          {
            logger_.Debug("Logged in: show close now dialog");
            if (WindowState == WindowState.Minimized)
            {
              WindowStateHandler__ShowMainWindowRequested(windowStateHandler_, EventArgs.Empty);
            }

            CheckForClose = Visibility.Visible;
          }
          else
          {
            logger_.Debug("Logged in: close has been confirmed, close the application.");
            DisconnectAndClose();
          }
        }
      }
      else
      {
        // When logged off, CloseImmediately lets the close pass at once. Otherwise the same
        // two-step confirmation applies, ending in a real close.
        if (sharedData_.ApplicationSettings.CloseImmediately)
        {
          logger_.Debug("Logged off: immediate close has been requested.");
          cancelCloseAction = false;
        }
        else if (CheckForClose != Visibility.Visible)
        {
          logger_.Debug("Logged off: show close now dialog");
          CheckForClose = Visibility.Visible;
        }
        else
        {
          logger_.Debug("Logged off: close has been confirmed, close the application.");
          cancelCloseAction = false;
        }
      }

      return cancelCloseAction;
    }

    private void ShowWindow()
    {
      if (isShown_)
      {
        return;
      }

      isHidden_ = false;
      isShown_ = true;
      Show();

      if (sharedData_.AshtSettings.HideFromTaskBar)
      {
        ClientDataContext.ShowTaskBarState = false;
      }
    }

    private void HideWindow()
    {
      if (isHidden_)
      {
        return;
      }

      isHidden_= true;
      isShown_ = false;
      Hide();
    }

    /// <summary>
    /// The handler is subscribed before Disconnect so that a Disconnected state raised during the
    /// call is not missed. The window closes only from that event.
    /// </summary>
    private void DisconnectAndClose()
    {
      // disconnect session
      callHandler_.CloseAllCalls();
      sessionHandler_.AccessSessionStateChanged += SessionHandler_AccessSessionStateChanged;
      sessionHandler_.Disconnect();
    }

    /// <summary>
    /// Every state but Disconnected is ignored. The handler unsubscribes at once so a later
    /// Disconnected cannot close the window again, then queues Close on the UI thread.
    /// </summary>
    private void SessionHandler_AccessSessionStateChanged(object sender, DomainLogic.Handler.SessionHandler.AccessSessionStateChangedEventArgs ea)
    {
      if (ea.State != DomainLogic.Handler.SessionHandler.SessionState.Disconnected)
      {
        return;
      }

      sessionHandler_.AccessSessionStateChanged -= SessionHandler_AccessSessionStateChanged;

      _ = Dispatcher.InvokeAsync(Close);

    }
    #endregion Methods
  }
}
