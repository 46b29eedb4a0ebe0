/*
 * Window of the compact widget view. Client mode changes show it at its restored size and place
 * when the view becomes Widget, and save its place and hide it when the view becomes MainWindow.
 * Show and hide requests from the window state handler restore or minimize it only while the view
 * is Widget. Closing is always cancelled and either passes a close request on or minimizes the
 * widget. With HideFromTaskBar on, the taskbar entry is toggled through the view model's
 * ShowTaskBarState.
 */
using System;
using Ninject.Extensions.Logging;
using Tallavel.Access.Client.Handler;
using Tallavel.Access.Client.Handler.ClientModeHandler;
using Tallavel.Access.Client.ViewModels.Widget;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.WindowStateHandler;

namespace Tallavel.Access.Client.Views.Widget
{
  public partial class WidgetMainWindowView
  {
    private readonly ILogger logger_;
    private readonly IWindowStateHandler windowStateHandler_;
    private readonly IClientModeHandler clientModeHandler_;
    private readonly SharedData sharedData_;
    
    /// <summary>
    /// Position saved when switching to the main window; while null, RestoreLocation falls back to
    /// the FirstSwitchLocation setting.
    /// </summary>
    private System.Windows.Point? widgetDisplayLocation_;

    /// <summary>
    /// These let ShowWindow and HideWindow call Show or Hide only on a change; both start false, so
    /// the first call of either goes through.
    /// </summary>
    private bool isShown_;
    private bool isHidden_;

    public WidgetMainWindowView(ILogger logger, IClientHandlerFactory clientHandlerFactory, IHandlerFactory handlerFactory, SharedData sharedData, WidgetMainWindowViewModel dataContext)
    {
      InitializeComponent();

      logger_ = logger;
      sharedData_ = sharedData;

      DataContext = dataContext;
      
      windowStateHandler_ = handlerFactory.CreateWindowStateHandler();
      windowStateHandler_.HideMainWindowRequested += WindowStateHandler__HideMainWindowRequested;
      windowStateHandler_.ShowMainWindowRequested += WindowStateHandler__ShowMainWindowRequested;

      clientModeHandler_ = clientHandlerFactory.CreateClientModeHandler();
      clientModeHandler_.ClientViewModeChanged += ClientModeHandler__ClientViewModeChanged;

      RestoreLocation();
      // The delegate routes taskbar changes to the view model's ShowTaskBarState.
      SetShowInTaskBar = (value) => { WidgetDataContext.ShowTaskBarState = value; };
    }

    public override ClientView ClientView
    {
      get => (ClientView) GetValue(ClientViewProperty);
      set
      {
        // Equal values are ignored, so the mode handler is not told again about a view it already
        // has.
        if(Equals(ClientView, value)) return;
        SetValue(ClientViewProperty, value);

        OnClientViewChanged();
      }
    }

    private WidgetMainWindowViewModel WidgetDataContext => DataContext as WidgetMainWindowViewModel;

    protected override void OnClientViewChanged()
    {
      clientModeHandler_.CurrentClientView = ClientView;
    }

    public override void PostActionsWindowMinimized()
    {
      base.PostActionsWindowMinimized();

      if (sharedData_.AshtSettings.HideFromTaskBar)
      {
        WidgetDataContext.ShowTaskBarState = false;
      }
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      // The window is never really closed here; it stays alive for later view switches.
      e.Cancel = true;
      
      // Only in widget view with close-to-tray off does closing switch to the main window and ask
      // the window state handler to close.
      if (ClientView == ClientView.Widget && !sharedData_.AshtSettings.CloseToTray)
      {
        ClientView = ClientView.MainWindow;
        
        logger_.Debug("Direct close has been requested in the widget.");
        windowStateHandler_.RequestClose();
      }
      base.OnClosing(e);

      // In the direct-close branch ClientView is already MainWindow, so this hide request returns early;
      // otherwise the widget is minimized.
      WindowStateHandler__HideMainWindowRequested(windowStateHandler_, EventArgs.Empty);
    }

    private void ClientModeHandler__ClientViewModeChanged(object sender, Basics.ItemEventArgs<ClientView> e)
    {
      // Window changes are queued on the dispatcher, and the view is read back from the mode
      // handler when the work runs rather than taken from the event args.
      Dispatcher.InvokeAsync(() =>
      {
        ClientView = clientModeHandler_.CurrentClientView;
        logger_.Debug("Widget visibility [{0}]", Visibility);

        if (ClientView == ClientView.Widget)
        {
          logger_.Debug("Widget has been requested, showing Widget");
          RestoreLocation();
          ShowWindow();
        }
        else if (ClientView == ClientView.MainWindow)
        {
          logger_.Debug("MainWindow has been requested, hiding Widget");
          // The position is saved before hiding, so the next switch back restores it.
          StoreLocation();
          HideWindow();
        }

        logger_.Debug("Widget visibility [{0}]", Visibility);
      });
    }

    private void RestoreLocation()
    {
      // Size limits are set before the stored size is applied; WPF keeps Height and Width within
      // Min and Max, so a stored 500 by 100 becomes 380 by 188.
      MaxHeight = 0;
      MaxWidth = 0;
      MaxHeight = 380;
      MaxWidth = 380;
      MinHeight = 236;
      MinWidth = 188;

      Height = sharedData_.AshtSettings.WidgetSize.Height;
      Width = sharedData_.AshtSettings.WidgetSize.Width;
      
      // A position saved by StoreLocation wins; otherwise the FirstSwitchLocation setting is used
      // and cached. If that is empty, the window keeps its current position.
      if(widgetDisplayLocation_ == null)
      {
        if (!sharedData_.AshtSettings.FirstSwitchLocation.IsEmpty)
        {
          widgetDisplayLocation_ = new System.Windows.Point(sharedData_.AshtSettings.FirstSwitchLocation.X, sharedData_.AshtSettings.FirstSwitchLocation.Y);
        }
        else
        {
          return;
        }
      }

      Left = widgetDisplayLocation_.Value.X;
      Top = widgetDisplayLocation_.Value.Y;
    }

    public bool Activate(bool restoreIfMinimized)
    {
      // The window is always set to Normal before activating.
      WindowState = System.Windows.WindowState.Normal;

      return Activate();
    }

    private void StoreLocation()
    {
      widgetDisplayLocation_ = new System.Windows.Point(Left, Top);
    }

    private void WindowStateHandler__ShowMainWindowRequested(object sender, EventArgs e)
    {
      // Requests are ignored unless the widget is the current view.
      if (ClientView != ClientView.Widget) return;

      ShowWidgetWindow();
    }

    private void ShowWidgetWindow()
    {
      Dispatcher.InvokeAsync(() =>
      {
        logger_.Debug("Showing of widget main window requested.");

        // With HideFromTaskBar on, the taskbar entry is shown while the window is restored and
        // activated, then removed again at the end.
        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          WidgetDataContext.ShowTaskBarState = true;
        }

        if (WindowState == System.Windows.WindowState.Minimized)
        {
          logger_.Trace("Window is minimized.");
          WindowState = System.Windows.WindowState.Normal;
        }
        

        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          WidgetDataContext.ShowTaskBarState = true;
        }

        WidgetDataContext.RefreshAlwaysOnTop();
        Activate();

        if (sharedData_.AshtSettings.HideFromTaskBar)
        {
          WidgetDataContext.ShowTaskBarState = false;
        }
      });
    }


    private void WindowStateHandler__HideMainWindowRequested(object sender, EventArgs e)
    {
      if (ClientView != ClientView.Widget) return;

      HideWidgetWindow();
    }

    private void HideWidgetWindow()
    {
      Dispatcher.InvokeAsync(() =>
      {
        logger_.Debug("Hiding of widget main window requested.");

        if (WindowState == System.Windows.WindowState.Minimized) return;
        
        WindowState = System.Windows.WindowState.Minimized;
        
      });
    }

    private void ShowWindow()
    {
      if (isShown_) return;

      isHidden_ = false;
      isShown_ = true;

      Show();

      if (sharedData_.AshtSettings.HideFromTaskBar)
      {
        WidgetDataContext.ShowTaskBarState = false;
      }
    }

    private void HideWindow()
    {
      if (isHidden_) return;

      isHidden_ = true;
      isShown_ = false;

      Hide();
    }
  }
}
