/*
 * The main window's code-behind resolves its handlers and the concierge view model from
 * MasterKernelProvider. It starts hidden and subscribes to view model and application state
 * events, which drive showing, restoring, minimizing and closing. Handlers that may be raised off
 * the UI thread re-post themselves through the captured dispatcher. OnClosing checks the session
 * state before a close goes through. The first completed start reports the telephony devices in a
 * balloon tip and then clears the setting that asks for it.
 */
namespace Tallavel.Access.Concierge;

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using NLog;
using Tallavel.Access.BusinessLogic.ConfigurationHandling;
using Tallavel.Access.BusinessLogic.Other;
using Tallavel.Access.BusinessLogic.SessionHandling;
using Tallavel.Access.Commons.Other;
using Tallavel.Access.Commons.TallavelConnect.ViewModels;
using Tallavel.Access.Concierge.TallavelConnect.ViewModels;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.Localization.SupportedLanguages;

using Gu.Localization;
using Hardcodet.Wpf.TaskbarNotification;

public partial class TallavelConnectMainWindow : TallavelWindow, IDisposable
{
    /// <summary>
    /// Initialised with the type, which runs MasterKernelProvider's static constructor before any
    /// window code.
    /// </summary>
    private static readonly ILogger logger = MasterKernelProvider.LogFactory.Invoke();

    private readonly TallavelConciergeViewModel tallavelConnectViewModel;
    private readonly ISettingsHandler settingsHandler;
    private readonly IApplicationStateHandler applicationStateHandler;
    private readonly ISessionHandler sessionHandler;
    private readonly Dispatcher dispatcher;
    /// <summary>
    /// Read by Activate to choose the state that a minimized window returns to.
    /// </summary>
    private WindowState previousWindowState;

    public TallavelConnectMainWindow()
    {
        this.InitializeComponent();

        // The handlers below compare the calling thread against this dispatcher.
        this.dispatcher = Application.Current.Dispatcher;

        logger.Info("Retrieve the program behavior settings to determine the skin and language.");

        this.settingsHandler = MasterKernelProvider.Get<ISettingsHandler>();
        this.sessionHandler = MasterKernelProvider.Get<ISessionHandler>();
        this.applicationStateHandler = MasterKernelProvider.Get<IApplicationStateHandler>();

        var settings = this.settingsHandler.ApplicationSettings;

        // Taken from settings here, then kept current by ApplicationStateHandler_SettingsChanged.
        this.Topmost = settings.AlwaysOnTop;
        
        this.tallavelConnectViewModel = MasterKernelProvider.Get<TallavelConciergeViewModel>();
        // The window stays hidden until the view model raises ShowApplication.
        this.Visibility = Visibility.Hidden;
        this.tallavelConnectViewModel.ShowApplication += this.ShowApplication;

        this.applicationStateHandler.SettingsChanged += this.ApplicationStateHandler_SettingsChanged;
        this.applicationStateHandler.ShowApplicationByLogicEvent += this.ApplicationStateHandler_ShowApplicationByLogicEvent;
        this.applicationStateHandler.MinimizeApplicationByLogicEvent += this.ApplicationStateHandler_MinimizeApplicationByLogicEvent;

        // ShowApplication and the three state handler events are attached before Start runs. The
        // handlers attached after Start only receive events raised later.
        this.tallavelConnectViewModel.Start();

        this.tallavelConnectViewModel.RequestClose += (sender, args) => this.ForceClose();

        // WindowState is set to Normal first, so Activate's restore-from-minimized branch does not
        // apply here.
        this.tallavelConnectViewModel.TrayIconDoubleClick += delegate
        {
            this.ShowInTaskbar = true;
            this.WindowState = WindowState.Normal;
            this.Activate(true);
        };

        this.tallavelConnectViewModel.FirstStartCompleted += this.FirstStartCompletedHandler;

        // The tray icon image follows the view model's ApplicationNotifyIcon property through a
        // binding rather than a copied value.
        this.AscTaskBarIcon.SetBinding(TaskbarIcon.IconSourceProperty, new Binding("ApplicationNotifyIcon")
        {
            Source = this.tallavelConnectViewModel
        });

        this.DataContext = this.tallavelConnectViewModel;

        this.Title = "ASC 170";
        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    /// <summary>
    /// Throws InvalidCastException if DataContext is ever replaced with something that is not a
    /// TallavelConnectViewModel.
    /// </summary>
    public TallavelConnectViewModel Context => (TallavelConnectViewModel)this.DataContext;

    /// <summary>
    /// A minimized window is restored to Normal only when previousWindowState is Normal. Every
    /// other recorded state, Minimized included, restores to Maximized. The result is WPF's
    /// Activate result.
    /// </summary>
    public bool Activate(bool restoreIfMinimized)
    {
        if (restoreIfMinimized)
        {
            if (this.WindowState == WindowState.Minimized)
            {
                // Restore from minimized state
                // Restore previous value of window state
                switch (this.previousWindowState)
                {
                    case WindowState.Normal:
                        this.WindowState = WindowState.Normal;
                        break;
                    default:
                        this.WindowState = WindowState.Maximized;
                        break;
                }
            }
        }

        return base.Activate();
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the managed view model is released. With disposing false nothing happens.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.tallavelConnectViewModel.Dispose();
        }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (e == null)
        {
            throw new ArgumentNullException("e");
        }

        // During application shutdown the close is never cancelled here.
        if (this.sessionHandler.DisconnectType == DisconnectType.ApplicationShutdown)
        {
            base.OnClosing(e);
            return;
        }

        // DoClose decides whether the close may continue, and a false result cancels it.
        e.Cancel = !this.DoClose();

        if (e.Cancel)
        {
            base.OnClosing(e);
            return;
        }

        // With a connected session the window stays open. The screen saver is re-enabled, the view
        // model is asked to stop and close, and this close is cancelled.
        if (this.sessionHandler.IsConnected)
        {
            MasterKernelProvider.Get<IScreenSaverHandler>().EnableScreenSaver();
            this.Context.StopAndClose();
            e.Cancel = true;
        }

        base.OnClosing(e);
    }

    private void ApplicationStateHandler_SettingsChanged(object sender, EventArgs e)
    {
        if (this.dispatcher.CheckAccess())
        {
            this.Topmost = this.settingsHandler.ApplicationSettings.AlwaysOnTop;
        }
        else
        {
            // Queues the same method on the UI thread, where CheckAccess then passes.
            this.dispatcher.BeginInvoke(new Action<object, EventArgs>(this.ApplicationStateHandler_SettingsChanged), sender, e);
        }
    }

    private void ShowApplication(object sender, EventArgs e)
    {
        if (this.dispatcher.CheckAccess())
        {
            // Unsubscribes itself, so only the first ShowApplication makes the window visible.
            this.tallavelConnectViewModel.ShowApplication -= this.ShowApplication;
            this.Visibility = Visibility.Visible;
        }
        else
        {
            this.dispatcher.BeginInvoke(new Action<object, EventArgs>(this.ShowApplication), sender, e);
        }
    }

    private void FirstStartCompletedHandler(object sender, EventArgs e)
    {
        var isMicrophoneRecognized = this.settingsHandler.GetTelephonyDevice(true, out var micro);
        var isSpeakerRecognized = this.settingsHandler.GetTelephonyDevice(false, out var speaker);
        var areDevicesRecognized = isMicrophoneRecognized && isSpeakerRecognized;
        // The balloon is skipped only when the flag is off and both devices are recognized. With
        // the flag off, a recognized microphone and an unrecognized speaker still show it.
        if (!this.settingsHandler.TelephonySettings.DisplayBalloonTip && areDevicesRecognized)
        {
            return;
        }

        // If either device is missing, both are cleared, so both lines show the placeholder names.
        if (micro == null || speaker == null)
        {
            micro = null;
            speaker = null;
        }

        var textBalloon = new StringBuilder(Translator<UIStrings>.Translate(nameof(UIStrings.BalloonMicrophone), Translator.CurrentCulture) + " ");

        // The placeholder stays in place when telephony devices are disabled or the device name is
        // empty.
        var microName = "Audio Recording Device Dummy";
        if (this.settingsHandler.TelephonySettings.EnableTelephonyDevices)
        {
            if (!string.IsNullOrEmpty(micro?.Name))
            {
                microName = micro.Name;
            }
        }

        textBalloon.Append(microName);
        textBalloon.Append(Environment.NewLine);
        textBalloon.Append(Translator<UIStrings>.Translate(nameof(UIStrings.BalloonSpeaker), Translator.CurrentCulture) + " ");

        var speakerName = "Audio Playout Device Dummy";
        if (this.settingsHandler.TelephonySettings.EnableTelephonyDevices)
        {
            if (!string.IsNullOrEmpty(speaker?.Name))
            {
                speakerName = speaker.Name;
            }
        }

        textBalloon.Append(speakerName);

        textBalloon.Append(Environment.NewLine);
        textBalloon.Append(Translator<UIStrings>.Translate(nameof(UIStrings.BalloonRing), Translator.CurrentCulture) + " ");
        textBalloon.Append(this.settingsHandler.AudioSettings.RenderDevice.Name);

        textBalloon.Append(Environment.NewLine);
        textBalloon.Append(Environment.NewLine);

        textBalloon.Append(Translator<UIStrings>.Translate(nameof(UIStrings.BalloonFooter), Translator.CurrentCulture));

        this.AscTaskBarIcon.ShowBalloonTip(Translator<UIStrings>.Translate(nameof(UIStrings.BalloonHeader), Translator.CurrentCulture), textBalloon.ToString(), BalloonIcon.Info);

        // Cleared and saved, so later starts show the balloon only when a device is not
        // recognized.
        this.settingsHandler.TelephonySettings.DisplayBalloonTip = false;
        this.settingsHandler.Save(AvailableSetting.Telephony);
    }

    private void ApplicationStateHandler_MinimizeApplicationByLogicEvent(object sender, EventArgs e)
    {
        // Minimizing by logic happens only with AutoHide on and the window not already minimized.
        if (false == this.settingsHandler.ApplicationSettings.AutoHide)
        {
            return;
        }

        if (this.WindowState == WindowState.Minimized)
        {
            return;
        }

        this.WindowState = WindowState.Minimized;

        // Records that this minimize came from logic and not from the user.
        this.applicationStateHandler.IsMinimizedByUser = false;
    }

    private void ApplicationStateHandler_ShowApplicationByLogicEvent(object sender, EventArgs e)
    {
        if (this.dispatcher.CheckAccess())
        {
            var initialTopmost = this.Topmost;

            if (this.WindowState == WindowState.Minimized)
            {
                logger.Trace("Window is minimized.");

                // Set when the window is restored from minimized by this event.
                this.applicationStateHandler.IsMinimizedByUser = true;

                this.IsWindowPopupFromCall = true;
                this.WindowState = WindowState.Normal;
            }

            // Flipping Topmost and restoring it brings the window forward while ending on the
            // configured value. The 15 ms sleep blocks the UI thread.
            this.Topmost = !initialTopmost;
            System.Threading.Thread.Sleep(15);
            this.Topmost = initialTopmost;
        }
        else
        {
            this.dispatcher.BeginInvoke(new EventHandler(this.ApplicationStateHandler_ShowApplicationByLogicEvent), sender, e);
        }
    }
}
