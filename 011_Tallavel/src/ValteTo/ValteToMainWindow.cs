/*
 * Hosts the application's main window. The constructor resolves its handlers from the kernel,
 * wires events from the root view model and the state, session, client-mode and widget handlers,
 * and applies the start-up settings. The ClientView setter switches between the full views and the
 * compact Phone view: it saves the position of the view being left, pushes the new view to the
 * handlers, then sets size limits, style and position for the view being entered. Minimizing and
 * restoring feed back into ClientView through WindowStateChanged, with
 * CurrentClientViewBeforeMinimize and IsWindowPopupFromCall as shared state. Handlers that may run
 * on another thread re-post themselves to the UI dispatcher before touching the window.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Gu.Localization;

using Hardcodet.Wpf.TaskbarNotification;

using NLog;
using Tallavel.Access.BusinessLogic;
using Tallavel.Access.BusinessLogic.AudioHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.ConfigurationHandling.SettingsFiles;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.Localization.SupportedLanguages;

using ValteTo.Other;
using ValteTo.Root.ViewModels;

namespace ValteTo
{
    /// <summary>
    /// Interaktionslogik für ValteToMainWindow.xaml
    /// </summary>
    public partial class ValteToMainWindow : TallavelWindow, IDisposable
    {
        #region Defines

        /// <summary>
        /// One logger shared by every instance, taken from the kernel's log factory.
        /// </summary>
        private static readonly ILogger logger = MasterKernelProvider.LogFactory();

        #endregion Defines

        #region Attribute

        /// <summary>
        /// Root view model that serves as DataContext, as the explicit source of the tray icon
        /// binding and as the origin of the show, close, tray and first-start events; it is
        /// disposed in Dispose(bool).
        /// </summary>
        private readonly ValteToRootViewModel tallavelConnectViewModel;

        /// <summary>
        /// One-shot redraw timer: OnActivated restarts it on every activation, and its first tick
        /// after 500 ms stops it and calls InvalidateVisual.
        /// </summary>
        private readonly DispatcherTimer timer;
        /// <summary>
        /// One-shot 1000 ms timer armed by a left-button release while IsMinimizedByUser is set. If
        /// the waiting flag is still set when it fires, both flags in the application state handler
        /// are cleared.
        /// </summary>
        private readonly DispatcherTimer minimizeTimer;
        /// <summary>
        /// Dispatcher of the thread that builds the window. ShowApplicationByLogic marshals through
        /// it, while the other handlers use Application.Current.Dispatcher.
        /// </summary>
        private readonly Dispatcher dispatcher;

        private readonly ISettingsHandler settingsHandler;
        private readonly IClientModeHandler clientModeHandler;
        private readonly WidgetViewHandler widgetViewHandler;
        private readonly IApplicationStateHandler applicationStateHandler;
        private readonly ISessionHandler sessionHandler;

        /// <summary>
        /// True while the window is not minimized. WindowStateChanged clears it on minimize and
        /// sets it on restore, and OnClientViewChanged records the return view only while it is
        /// true.
        /// </summary>
        private bool windowOpened = true;
        /// <summary>
        /// NaN means no full-view position has been saved yet, and RestorePosition then leaves Top
        /// and Left as they are.
        /// </summary>
        private double normalTop = double.NaN;
        private double normalLeft = double.NaN;
        /// <summary>
        /// Same NaN rule for the Phone view position, read by RestoreWidgetPosition.
        /// </summary>
        private double widgetTop = double.NaN;
        private double widgetLeft = double.NaN;

        #endregion Attribute

        #region Constructor

        public ValteToMainWindow()
        {
            // Must run first so that the XAML parts, such as AshtTaskBarIcon used in the binding
            // below, exist.
            this.InitializeComponent();

            IBusinessHandlerFactory handlerFactory = MasterKernelProvider.Get<IBusinessHandlerFactory>();
            this.settingsHandler = handlerFactory.CreateSettingsHandler();
            this.clientModeHandler = MasterKernelProvider.Get<IClientModeHandler>();
            this.widgetViewHandler = MasterKernelProvider.Get<WidgetViewHandler>();
            this.applicationStateHandler = MasterKernelProvider.Get<IApplicationStateHandler>();
            this.sessionHandler = handlerFactory.CreateSessionHandler();

            // The lambdas below read this ApplicationSettings instance captured here, whereas
            // ApplicationStateHandler_SettingsChanged reads settingsHandler.ApplicationSettings
            // again on each event.
            ApplicationSettings applicationSettings = this.settingsHandler.ApplicationSettings;
            this.Topmost = applicationSettings.AlwaysOnTop;
            ValteToMainWindow.logger.Trace("Instance ValteToRootViewModel");
            // create the view model
            this.tallavelConnectViewModel = MasterKernelProvider.Get<ValteToRootViewModel>();
            // The window starts hidden. Only ShowApplication, a tray double click or a close
            // request makes it visible.
            this.Visibility = Visibility.Hidden;

            ValteToMainWindow.logger.Trace("Start ValteToRootViewModel");

            // Hooked before Start is called, so the handler is already in place if the view model
            // raises ShowApplication while starting.
            this.tallavelConnectViewModel.ShowApplication += this.ShowApplication;

            this.applicationStateHandler.SettingsChanged += this.ApplicationStateHandler_SettingsChanged;

            this.tallavelConnectViewModel.Start();

            this.sessionHandler.SessionConnected += this.SessionHandler_SessionConnected;
            // Starting minimized is honoured only together with auto login.
            if (applicationSettings.StartMinimized && applicationSettings.AutoLogin)
            {
                this.WindowState = WindowState.Minimized;
                if (applicationSettings.HideFromTaskBar)
                {
                    this.Visibility = Visibility.Hidden;
                }
            }

            this.applicationStateHandler.ShowApplicationByLogicEvent += this.ShowApplicationByLogic;
            this.applicationStateHandler.MinimizeApplicationByLogicEvent += this.OnMinimizeApplicationByLogic;
            this.applicationStateHandler.SpecialMinimizingEvent += this.OnSpecialMinimize;

            // A close request first leaves the Phone view for Native, so the ClientView setter
            // saves the widget position and restores the full layout. A hidden window is then
            // shown, and ActivateWindow runs synchronously at background priority. The calling
            // thread then blocks for 500 ms before Activate(true) and ForceClose.
            this.tallavelConnectViewModel.RequestClose += (sender, args) =>
            {
                if (ClientView == ClientView.Phone)
                {
                    ClientView = ClientView.Native;
                }

                if (Visibility == Visibility.Hidden)
                {
                    Console.WriteLine("ASHT-DEBUG TrayDoubleClickHandler: Visibility => Hidden");
                    Visibility = Visibility.Visible;
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new Action(ActivateWindow));
                }

                Thread.Sleep(500);
                this.Activate(true);
                this.ForceClose();
            };

            // A tray double click with HideFromTaskBar off restores the window to Normal and
            // activates it. With HideFromTaskBar on, a hidden window is shown and ActivateWindow
            // is queued asynchronously, unlike in the close request. An already visible window
            // goes through Activate(true), which restores it from minimized.
            this.tallavelConnectViewModel.TrayIconDoubleClick += (sender, args) =>
            {
                if (!applicationSettings.HideFromTaskBar)
                {
                    this.ShowInTaskbar = true;
                }

                if (applicationSettings.HideFromTaskBar)
                {
                    Console.WriteLine("ASHT-DEBUG TrayDoubleClickHandler:  HideFromTaskBar => true");
                    if (this.Visibility == Visibility.Hidden)
                    {
                        Console.WriteLine("ASHT-DEBUG TrayDoubleClickHandler: Visibility => Hidden");
                        this.Visibility = Visibility.Visible;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(ActivateWindow));
                    }
                    else if (this.Visibility == Visibility.Visible)
                    {
                        Console.WriteLine("ASHT-DEBUG TrayDoubleClickHandler: Visibility => Visible");
                        this.Activate(true);
                    }
                }
                else
                {
                    Console.WriteLine("ASHT-DEBUG TrayDoubleClickHandler: HideFromTaskBar => false => SetWindowState => Normal");
                    this.WindowState = WindowState.Normal;
                    this.Activate(true);
                }
            };

            this.tallavelConnectViewModel.FirstStartCompleted += this.FirstStartCompletedHandler;

            // Set data context
            ValteToMainWindow.logger.Trace("Set the data context");

            this.DataContext = this.tallavelConnectViewModel;

            // The tray icon's image follows the view model's ApplicationNotifyIcon property. The
            // view model is set as an explicit source, so the binding does not depend on
            // DataContext.
            this.AshtTaskBarIcon.SetBinding(TaskbarIcon.IconSourceProperty, new System.Windows.Data.Binding("ApplicationNotifyIcon")
            {
                Source = this.tallavelConnectViewModel
            });

            this.clientModeHandler.ClientModeChangedEvent += this.ClientModeChangedEvent;
            this.clientModeHandler.ClientViewChangedEvent += this.ClientViewChangedEvent;

            Title = "ASHT 170";
            // Initial taskbar presence only. Later setting changes are applied by
            // ApplicationStateHandler_SettingsChanged.
            ShowInTaskbar = !applicationSettings.HideFromTaskBar;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            this.timer = new DispatcherTimer {Interval = new TimeSpan(0, 0, 0, 0, 500) };
            this.timer.Tick += this.OnTimerTick;
            this.minimizeTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 1000) };
            this.minimizeTimer.Tick += this.OnMinimizeTimerTick;
            // PreNotifyInput on the application's input manager sees every input in the
            // application, not only input for this window, so CurrentPreNotifyInput filters it
            // itself.
            InputManager.Current.PreNotifyInput += this.CurrentPreNotifyInput;
            this.StateChanged += this.WindowStateChanged;
            this.dispatcher = Dispatcher.CurrentDispatcher;
            this.widgetViewHandler.ClientViewModeChanged += this.ClientViewModeChangedHandler;
            this.MouseDown += this.ValteToMainWindowMouseDown;
        }

        #endregion Constructor

        #region Properties

        public ValteToRootViewModel TallavelConnectViewModel
        {
            get
            {
                return this.tallavelConnectViewModel;
            }
        }

        /// <summary>
        /// Read by Activate(true) when restoring from minimized: Normal restores to Normal, and any
        /// other value restores to Maximized. The enum default is Normal.
        /// </summary>
        public WindowState PreviousWindowState { get; set; }

        /// <summary>
        /// The position of the view being left is saved before the new value is stored. Leaving
        /// Phone, including Phone to Phone, saves the widget position, and entering Phone from any
        /// other view saves the normal position. Example Native to Phone: SavePosition, store and
        /// notify, RestoreWidgetPosition, PrepareSize pins the size to WidgetSize, WidgetStyle,
        /// then PostprocessSize widens the limits to between 188x236 and 380x380.
        /// </summary>
        public override ClientView ClientView
        {
            get
            {
                return (ClientView)this.GetValue(TallavelWindow.ClientViewProperty);
            }
            set
            {
                if (ClientView == ClientView.Phone)
                {
                    // save widget position
                    this.SaveWidgetPosition();
                }
                else if (value == ClientView.Phone)
                {
                    // save normal position
                    this.SavePosition();
                }

                // Captured before SetValue so that the position decision below still sees the
                // previous view.
                ClientView oldView = ClientView;
                this.SetValue(TallavelWindow.ClientViewProperty, value);
                this.OnClientViewChanged();

                // Runs after the new value is stored, so the size is saved only when the view
                // being entered is a full one.
                if (ClientView != ClientView.Phone)
                {
                    this.SaveSize();
                }

                // Switching from NativeMax to Native still restores the saved normal position.
                // Only Native to Native keeps the current one. Every view but Phone is a full one.
                if (value != ClientView.Phone)
                {
                    if (oldView != ClientView.Native)
                    {
                        this.RestorePosition();
                    }

                    this.PostprocessSize();
                    this.Style = PhoneStyle;
                }
                else
                {
                    this.RestoreWidgetPosition();

                    this.PrepareSize();
                    this.Style = WidgetStyle;

                    this.PostprocessSize();
                }
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Records the view to return to after minimizing. For a call popup it is recorded only
        /// when the widget is not used, and otherwise it is always recorded. WindowStateChanged
        /// reads it on minimize when UseWidget is off, and on restore when UseWidget is on.
        /// </summary>
        public override void PreActionsWindowMinimized()
        {
            if (this.IsWindowPopupFromCall)
            {
                if (!this.settingsHandler.ApplicationSettings.UseWidget)
                {
                    this.CurrentClientViewBeforeMinimize = this.ClientView;
                }
            }
            else
            {
                this.CurrentClientViewBeforeMinimize = this.ClientView;
            }
        }

        /// <summary>
        /// Hides Window.Activate. Restores a minimized window when asked, shows an invisible one,
        /// and briefly forces Topmost to raise the window. The 15 ms sleep blocks the calling
        /// thread between the two Topmost writes. The result is that of the base Activate.
        /// </summary>
        public new bool Activate(bool restoreIfMinimized)
        {
            if (restoreIfMinimized && this.WindowState == WindowState.Minimized)
            {
                this.WindowState = this.PreviousWindowState == WindowState.Normal ? WindowState.Normal : WindowState.Maximized;
            }

            // Elevate semantic to force window on top.
            if (!this.IsVisible)
            {
                this.Show();
            }

            var previousTopmost = this.Topmost;
            this.Topmost = true;
            Thread.Sleep(15);
            this.Topmost = previousTopmost;

            return base.Activate();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each activation restarts the 500 ms timer, so a redraw follows every activation.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            this.timer.Start();
        }

        /// <summary>
        /// Only the view model and the widget handler are disposed, and only when disposing is
        /// true. With false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.tallavelConnectViewModel.Dispose();
                this.widgetViewHandler.Dispose();
            }
        }

        /// <summary>
        /// Takes effect only in the Phone view. It pins both minimum and maximum to WidgetSize, and
        /// PostprocessSize then replaces these limits within the same setter call.
        /// </summary>
        protected override void PrepareSize()
        {
            if (this.ClientView != ClientView.Phone)
            {
                return;
            }

            this.MinHeight = this.settingsHandler.ApplicationSettings.WidgetSize.Height;
            this.MinWidth = this.settingsHandler.ApplicationSettings.WidgetSize.Width;

            this.MaxHeight = this.settingsHandler.ApplicationSettings.WidgetSize.Height;
            this.MaxWidth = this.settingsHandler.ApplicationSettings.WidgetSize.Width;
        }

        /// <summary>
        /// In the Phone view the limits become 188x236 to 380x380. Otherwise only the maximum is
        /// set, to 1056x736, and the minimum keeps its last value. After Phone to Native, for
        /// example, MinWidth stays 188 and MinHeight 236.
        /// </summary>
        protected void PostprocessSize()
        {
            if (this.ClientView == ClientView.Phone)
            {
                // I don't really know why we have to set max before min but the other way round it
                // doesn't work
                this.MaxHeight = 0;
                this.MaxHeight = this.settingsHandler.ApplicationSettings.WidgetSize.Height;

                this.MaxHeight = 380;
                this.MaxWidth = 380;

                this.MinHeight = 236;
                this.MinWidth = 188;
            }
            else
            {
                this.MaxHeight = 736;
                this.MaxWidth = 1056;
            }
        }

        /// <summary>
        /// Besides the base behaviour, keeps a local copy that RestorePosition reads back when a
        /// full view is entered.
        /// </summary>
        protected override void SavePosition()
        {
            base.SavePosition();
            this.normalTop = this.Top;
            this.normalLeft = this.Left;
        }

        protected virtual void SaveWidgetPosition()
        {
            this.widgetTop = this.Top;
            this.widgetLeft = this.Left;
        }

        /// <summary>
        /// Uses only the locally saved coordinates. Each axis is restored independently and skipped
        /// while it is still NaN.
        /// </summary>
        protected override void RestorePosition()
        {
            if (!double.IsNaN(this.normalTop))
            {
                this.Top = this.normalTop;
            }

            if (!double.IsNaN(this.normalLeft))
            {
                this.Left = this.normalLeft;
            }
        }

        protected virtual void RestoreWidgetPosition()
        {
            if (!double.IsNaN(this.widgetTop))
            {
                this.Top = this.widgetTop;
            }

            if (!double.IsNaN(this.widgetLeft))
            {
                this.Left = this.widgetLeft;
            }
        }

        /// <summary>
        /// A close during a SystemCall disconnect goes straight to the base without DoClose.
        /// Otherwise a false from DoClose cancels the close. When closing proceeds, the
        /// ClientModeChanged handler is removed. With a live session, the screen saver is
        /// re-enabled, StopAndClose is called on the DataContext if it casts to the connect view
        /// model type, and this close is cancelled, so the window stays open while the view model
        /// shuts down.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            if (this.sessionHandler.DisconnectType == DisconnectType.SystemCall)
            {
                base.OnClosing(e);
                return;
            }

            e.Cancel = !this.DoClose();
            if (e.Cancel)
            {
                // first do the closing processes
                base.OnClosing(e);
                return;
            }

            if (e.Cancel && this.ClientView == ClientView.Phone && !this.settingsHandler.ApplicationSettings.CloseToTray)
            {
                this.ClientView = ClientView.Native;
            }

            this.clientModeHandler.ClientModeChangedEvent -= this.ClientModeChangedEvent;
            if (this.sessionHandler.IsConnected)
            {
                IScreenSaverHandler screenSaver = MasterKernelProvider.Get<IScreenSaverHandler>();
                screenSaver.EnableScreenSaver();
                (this.DataContext as TallavelConnectViewModel)?.StopAndClose();
                e.Cancel = true;
            }

            base.OnClosing(e);
        }

        protected override void OnClientViewChanged()
        {
            // Both handlers receive the window's view so that all three agree.
            // ClientViewChangedEvent compares the values before assigning, so an echoed event does
            // not run the setter again.
            this.clientModeHandler.ClientView = this.ClientView;
            this.widgetViewHandler.ClientViewMode = this.ClientView;
            base.OnClientViewChanged();

            // While a call popup is open and the window is not minimized, every view change
            // becomes the view to return to after minimizing.
            if (this.IsWindowPopupFromCall && this.windowOpened)
            {
                this.CurrentClientViewBeforeMinimize = this.ClientView;
            }
        }

        /// <summary>
        /// The parameterless call resolves to Window.Activate, so this path skips the Topmost
        /// toggle of Activate(bool).
        /// </summary>
        private void ActivateWindow()
        {
            Console.WriteLine("ASHT-DEBUG ActivateWindow: ActivateWindow");
            this.WindowState = WindowState.Normal;
            this.Activate();
        }


        #region EventHandler

        /// <summary>
        /// If called off the UI thread, the handler re-queues itself with the same arguments on the
        /// application dispatcher, then applies AlwaysOnTop and HideFromTaskBar from the current
        /// settings.
        /// </summary>
        private void ApplicationStateHandler_SettingsChanged(object sender, EventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.Topmost = this.settingsHandler.ApplicationSettings.AlwaysOnTop;
                this.ShowInTaskbar = !this.settingsHandler.ApplicationSettings.HideFromTaskBar;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<object, EventArgs>(this.ApplicationStateHandler_SettingsChanged), sender, e);
            }
        }

        /// <summary>
        /// Applies the widget handler's view through the setter, with the same re-queueing off the
        /// UI thread.
        /// </summary>
        private void ClientViewModeChangedHandler(object sender, ViewModeChangedEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.ClientView = e.ClientView;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<object, ViewModeChangedEventArgs>(this.ClientViewModeChangedHandler), sender, e);
            }
        }

        private void ClientViewChangedEvent(object sender, ClientViewChangedEventArgs e)
        {
            if (this.ClientView != this.clientModeHandler.ClientView)
            {
                this.ClientView = this.clientModeHandler.ClientView;
            }
        }

        private void ClientModeChangedEvent(object sender, ClientModeChangedEventArgs e)
        {
            // Only the mode is copied. Unlike a view change, a mode change is not saved or echoed
            // back.
            this.ClientMode = e.NewClientMode;
        }

        /// <summary>
        /// Unsubscribes itself, so only the first ShowApplication makes the window visible.
        /// </summary>
        private void ShowApplication(object sender, EventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                this.tallavelConnectViewModel.ShowApplication -= this.ShowApplication;
                this.Visibility = Visibility.Visible;
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action<object, EventArgs>(this.ShowApplication), sender, e);
            }
        }

        /// <summary>
        /// The balloon is skipped only when balloon tips are off and both devices were recognized,
        /// so a device that is not recognized always shows it. If either device is null, both are
        /// cleared and both lines show placeholder names. Example: microphone found, speaker null,
        /// so both lines read the dummy text. The ring line uses AudioSettings.RenderDevice.Name
        /// directly.
        /// </summary>
        private void FirstStartCompletedHandler(object sender, EventArgs e)
        {
            bool devicesRecognized = this.settingsHandler.GetTelephonyDevice(true, out TelephonyDevice microphone);

            // The non-short-circuit &= still makes the second call, so speaker is always assigned.
            devicesRecognized &= this.settingsHandler.GetTelephonyDevice(false, out TelephonyDevice speaker);

            if (!this.settingsHandler.TelephonySettings.DisplayBalloonTip && devicesRecognized)
            {
                return;
            }

            if (microphone == null || speaker == null)
            {
                microphone = null;
                speaker = null;
            }


            StringBuilder balloonMessage = new StringBuilder(Translator<UIStrings>.Translate("BalloonMicrophone", Translator.CurrentCulture) + " ");
            string microphoneName = string.IsNullOrEmpty(microphone?.Name) ? "Audio Recording Device Dummy" : microphone.Name;
            balloonMessage.Append(microphoneName);

            balloonMessage.Append(Environment.NewLine);

            balloonMessage.Append(Translator<UIStrings>.Translate("BalloonSpeaker", Translator.CurrentCulture) + " ");
            string speakerName = string.IsNullOrEmpty(speaker?.Name) ? "Audio Playout Device Dummy" : speaker.Name;
            balloonMessage.Append(speakerName);

            balloonMessage.Append(Environment.NewLine);

            balloonMessage.Append(Translator<UIStrings>.Translate("BalloonRing", Translator.CurrentCulture) + " ");
            balloonMessage.Append(this.settingsHandler.AudioSettings.RenderDevice.Name);

            balloonMessage.Append(Environment.NewLine);

            balloonMessage.Append(Environment.NewLine);

            balloonMessage.Append(Translator<UIStrings>.Translate("BalloonFooter", Translator.CurrentCulture));
            this.AshtTaskBarIcon.ShowBalloonTip(Translator<UIStrings>.Translate("BalloonHeader", Translator.CurrentCulture), balloonMessage.ToString(), BalloonIcon.Info);
        }

        /// <summary>
        /// Minimizes after the session connects when StartMinimized is set, whether or not auto
        /// login is on. Invoke runs this synchronously on the window's dispatcher from any thread.
        /// </summary>
        private void SessionHandler_SessionConnected(object sender, EventArgs e)
        {
            if (!this.settingsHandler.ApplicationSettings.StartMinimized)
            {
                return;
            }

            this.Dispatcher?.Invoke(new Action(() =>
            {
                this.WindowState = WindowState.Minimized;
            }));
        }

        #endregion EventHandler


        private void OnTimerTick(object sender, EventArgs e)
        {
            this.timer.Stop();
            Console.WriteLine("Trigger Invalidate Visual");
            this.InvalidateVisual();
        }

        /// <summary>
        /// On minimize, the window is hidden if it must stay off the taskbar. Without the widget it
        /// returns to the saved view, the popup flag is cleared and windowOpened becomes false. On
        /// restore with the widget, a call popup shows the Phone view and any other restore shows
        /// the saved view. Example: widget on, a call arrives while minimized,
        /// ShowApplicationByLogic sets the popup flag and Normal, so the Phone view appears.
        /// </summary>
        private void WindowStateChanged(object sender, EventArgs e)
        {
            if (this.settingsHandler.ApplicationSettings.HideFromTaskBar && this.WindowState == WindowState.Minimized)
            {
                this.Visibility = Visibility.Hidden;
            }

            if (this.WindowState == WindowState.Minimized)
            {
                if (!this.settingsHandler.ApplicationSettings.UseWidget)
                {
                    // This runs while windowOpened is still true, so OnClientViewChanged may
                    // record the same view again during a call popup. The value does not change.
                    this.ClientView = this.CurrentClientViewBeforeMinimize;
                }

                if (this.IsWindowPopupFromCall)
                {
                    this.IsWindowPopupFromCall = false;
                }

                this.windowOpened = false;
            }
            else
            {
                if (this.settingsHandler.ApplicationSettings.UseWidget)
                {
                    this.ClientView = !this.IsWindowPopupFromCall ?
                        this.CurrentClientViewBeforeMinimize : ClientView.Phone;
                }

                this.windowOpened = true;
            }
        }

        /// <summary>
        /// Reacts only to mouse button input while the window is not minimized. A left-button
        /// release arms the one-second timer and sets the waiting flag, but only if the timer is
        /// idle and the state handler reports IsMinimizedByUser.
        /// </summary>
        private void CurrentPreNotifyInput(object sender, NotifyInputEventArgs e)
        {
            if (!(e.StagingItem.Input is MouseButtonEventArgs))
            {
                return;
            }

            if (this.WindowState == WindowState.Minimized)
            {
                return;
            }

            MouseButtonEventArgs mouse = (MouseButtonEventArgs)e.StagingItem.Input;
            if (mouse.ChangedButton == MouseButton.Left && mouse.LeftButton == MouseButtonState.Released && !this.minimizeTimer.IsEnabled && this.applicationStateHandler.IsMinimizedByUser)
            {
                this.minimizeTimer.Start();
                this.applicationStateHandler.IsWaitingForSpecialMinimizingAction = true;
            }
        }

        /// <summary>
        /// If nothing cleared the waiting flag within the second, the minimized-by-user state is
        /// reset as well.
        /// </summary>
        private void OnMinimizeTimerTick(object sender, EventArgs e)
        {
            this.minimizeTimer.Stop();
            if (this.applicationStateHandler.IsWaitingForSpecialMinimizingAction)
            {
                this.applicationStateHandler.IsMinimizedByUser = false;
                this.applicationStateHandler.IsWaitingForSpecialMinimizingAction = false;
            }
        }

        /// <summary>
        /// Raises the window for logic events such as incoming calls. When minimized, it marks
        /// IsMinimizedByUser. With HideFromTaskBar it shows a hidden window and restores it without
        /// activation. Otherwise it sets Normal, which runs WindowStateChanged. In every case
        /// Topmost is flipped and set back after 15 ms, whatever its value: for example true, then
        /// false, then true.
        /// </summary>
        private void ShowApplicationByLogic(object sender, EventArgs e)
        {
            if (this.dispatcher.CheckAccess())
            {
                bool topmost = this.Topmost;
                if (this.WindowState == WindowState.Minimized)
                {
                    logger.Trace("Window is minimized.");

                    this.applicationStateHandler.IsMinimizedByUser = true;
                    if (this.settingsHandler.ApplicationSettings.HideFromTaskBar)
                    {
                        if (this.Visibility == Visibility.Hidden)
                        {
                            this.Visibility = Visibility.Visible;
                            this.IsWindowPopupFromCall = true;
                        }
                        NativeMethods.RestoreNoActivate(this);
                    }
                    else
                    {
                        this.IsWindowPopupFromCall = true;

                        this.WindowState = WindowState.Normal;
                    }
                }

                this.Topmost = !topmost;
                Thread.Sleep(15);
                this.Topmost = topmost;
            }
            else
            {
                // Re-queued on the dispatcher captured in the constructor, with the same sender
                // and arguments.
                this.dispatcher.BeginInvoke(new EventHandler(this.ShowApplicationByLogic), sender, e);
            }
        }

        /// <summary>
        /// Minimizes only when AutoHide is on and the window is not already minimized. The state
        /// change runs WindowStateChanged before the flag is cleared.
        /// </summary>
        private void OnMinimizeApplicationByLogic(object sender, EventArgs e)
        {
            if (!this.settingsHandler.ApplicationSettings.AutoHide)
            {
                return;
            }

            if (this.WindowState == WindowState.Minimized)
            {
                return;
            }

            this.WindowState = WindowState.Minimized;
            this.applicationStateHandler.IsMinimizedByUser = false;
        }

        /// <summary>
        /// Same minimize as the AutoHide path but without checking the setting. It also clears
        /// IsMinimizedByUser afterwards.
        /// </summary>
        private void OnSpecialMinimize(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                return;
            }

            this.WindowState = WindowState.Minimized;
            this.applicationStateHandler.IsMinimizedByUser = false;
        }

        /// <summary>
        /// A left press anywhere on the window starts a drag that moves it.
        /// </summary>
        private void ValteToMainWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        #endregion Methods
    }
}
