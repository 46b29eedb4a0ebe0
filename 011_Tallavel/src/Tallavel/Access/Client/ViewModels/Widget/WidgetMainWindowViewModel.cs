/*
 * Backs the widget window. On each master page update it queues work on the dispatcher that sets
 * the login flag and either shows a new widget main page, when the content page is requested, or
 * clears it. The window properties for always-on-top, task bar visibility and close behaviour are
 * read live from shared settings. Several of them are re-announced when the login state changes or
 * a SettingsChangedMessage arrives. Replacing the main page always closes the old one before
 * opening the new one, and Dispose only writes a log entry.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.Controller;
using Tallavel.Access.ClientShared.Controller.MasterPageViewController;
using Tallavel.Access.ClientShared.ViewModels.MainPages;
using Tallavel.Access.ClientShared.ViewModels.Workbench;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Client.ViewModels.Widget
{
    public sealed class WidgetMainWindowViewModel : INotifyPropertyChanged, IDisposable
    {
        private readonly ILogger logger_;
        private readonly IMasterPageViewController masterPageViewController_;
        private readonly IAshtViewModelFactory ashtViewModelFactory_;
        private readonly SharedData sharedData_;
        private readonly Dispatcher dispatcher_;

        /// <summary>
        /// Changed only through MainContentViewModel, which keeps PageClosing and PageOpening
        /// paired.
        /// </summary>
        private MainPageViewModel mainContentViewModel_;
        private bool isLoggedIn_;
        private bool showTaskBarState_;
        /// <summary>
        /// True only during RefreshAlwaysOnTop, when it makes AlwaysOnTop report the inverted
        /// setting.
        /// </summary>
        private bool refreshAlwaysOnTop_;
        private bool widgetEnabled_ = true;

        public WidgetMainWindowViewModel(ILogger logger,
                                         IAshtViewModelFactory ashtViewModelFactory,
                                         ICommonsControllerFactory commonsControllerFactory,
                                         IMessageManager messageManager,
                                         Dispatcher dispatcher,
                                         SharedData sharedData)
        {
            logger_ = logger;
            ashtViewModelFactory_ = ashtViewModelFactory;
            dispatcher_ = dispatcher;
            sharedData_ = sharedData;
            // The controller is created per window view model, and its update event is hooked on
            // the next lines after StatusBar exists.
            masterPageViewController_ = commonsControllerFactory.CreateMasterPageViewController();
            StatusBar = ashtViewModelFactory.CreateClientStatusBarViewModel();
            masterPageViewController_.MasterPageUpdateRequested += MasterPageViewController_MasterPageUpdateRequested;
            messageManager.Subscribe<SettingsChangedMessage>(this, OnSettingsChangedMessageReceived);
        }
        public string DisplayName { get { return nameof(WidgetMainWindowViewModel); } }
        public StatusBarViewModel StatusBar { get; private set; }
        public MainPageViewModel MainContentViewModel
        {
            get => mainContentViewModel_;
            set
            {
                // Setting the current page again, or null over null, does nothing, so a redundant
                // set never closes and reopens a page.
                if (Equals(mainContentViewModel_, value))
                    return;

                // The old page closes before the field changes, then the new page opens, then
                // bindings are told. With a null value only the closing happens.
                mainContentViewModel_?.PageClosing();

                mainContentViewModel_ = value;

                mainContentViewModel_?.PageOpening();

                OnPropertyChanged(nameof(MainContentViewModel));
            }
        }

        public bool ShowTaskBarState
        {
            // True if the flag is set or the settings do not hide the window from the task bar.
            // For example, HideFromTaskBar false gives true whatever the flag holds.
            get => showTaskBarState_ || !sharedData_.AshtSettings.HideFromTaskBar;
            set
            {
                showTaskBarState_ = value;
                OnPropertyChanged("ShowTaskBarState");
            }
        }

        public bool CloseImmediately => sharedData_.ApplicationSettings.CloseImmediately;
        public bool AlwaysOnTop
        {
            get
            {
                // During a refresh the getter returns the opposite of the setting, so a binding
                // sees the value flip and then flip back.
                if (refreshAlwaysOnTop_)
                    return !sharedData_.ApplicationSettings.AlwaysOnTop;

                return sharedData_.ApplicationSettings.AlwaysOnTop;
            }
        }

        /// <summary>
        /// Logged out gives 0, or 2 when CloseImmediately is set. Logged in with CloseToTray gives
        /// 1, or 3 when the window is also hidden from the task bar. Logged in without CloseToTray
        /// gives 0 or 2, as when logged out.
        /// </summary>
        public int CloseBehavior
        {
            get
            {
                if (!IsLoggedIn)
                {
                    if (!sharedData_.ApplicationSettings.CloseImmediately)
                        return 0;
                    else
                        return 2;
                }
                else
                {
                    if (sharedData_.AshtSettings.CloseToTray)
                    {
                        if (!sharedData_.AshtSettings.HideFromTaskBar)
                            return 1;
                        else
                            return 3;
                    }
                    else
                    {
                        if (!sharedData_.ApplicationSettings.CloseImmediately)
                            return 0;
                        else
                            return 2;
                    }
                }
            }
        }

        public bool WidgetEnabled
        {
            get => widgetEnabled_;
            set
            {
                widgetEnabled_ = value;
                OnPropertyChanged(nameof(WidgetEnabled));
            }
        }
        public bool IsLoggedIn
        {
            get => isLoggedIn_;
            set
            {
                // Besides IsLoggedIn itself, this re-announces the settings-based properties,
                // because their values can change with the login state.
                isLoggedIn_ = value;
                OnPropertyChanged(nameof(IsLoggedIn));
                UpdateProperties();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void Dispose()
        {
            // Disposing only logs the instance; the constructor's event and message subscriptions
            // are not touched here.
            Disposing();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Raises AlwaysOnTop with the inverted value, blocks the calling thread for 15 ms, then
        /// raises it with the real value, so a bound window sees a change even when the setting
        /// itself has not changed.
        /// </summary>
        public void RefreshAlwaysOnTop()
        {
            refreshAlwaysOnTop_ = true;
            OnPropertyChanged(nameof(AlwaysOnTop));

            Thread.Sleep(15);

            refreshAlwaysOnTop_ = false;
            OnPropertyChanged(nameof(AlwaysOnTop));
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Disposing()
        {
            // The message is built before the try, so only the logger call is guarded. A failing
            // logger writes its exception to the console instead of propagating it.
            var finalizedMessage = string.Format(CultureInfo.CurrentCulture, "{0} ({1}) ({2}) Finalized", this.GetType().Name, DisplayName, this.GetHashCode());

            try
            {
                logger_.Debug(finalizedMessage);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void MasterPageViewController_MasterPageUpdateRequested(object sender, MasterPageUpdateRequestedEventArgs e)
        {
            // The update is queued on the stored dispatcher instead of running on the thread that
            // raised the event. Property changes and page opening therefore happen on the
            // dispatcher.
            dispatcher_.InvokeAsync(() =>
            {
                // IsLoggedIn is set before the page changes, so UpdateProperties runs first. Every
                // content page request creates a new widget view model through the factory.
                IsLoggedIn = e.RequestedMasterPage == MasterPage.ContentPage;
                MainContentViewModel = e.RequestedMasterPage == MasterPage.ContentPage
                    ? ashtViewModelFactory_.CreateClientWidgetViewModel()
                    : null;
            });
        }

        private void OnSettingsChangedMessageReceived(SettingsChangedMessage message)
        {
            // Settings changes re-announce the same properties as a login change.
            UpdateProperties();
        }

        /// <summary>
        /// Each call raises these three notifications in this order.
        /// </summary>
        private void UpdateProperties()
        {
            OnPropertyChanged(nameof(AlwaysOnTop));
            OnPropertyChanged(nameof(ShowTaskBarState));
            OnPropertyChanged(nameof(CloseImmediately));
        }
    }
}
