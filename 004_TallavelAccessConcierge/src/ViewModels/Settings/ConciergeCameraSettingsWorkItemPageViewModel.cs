/*
 * Hosts the camera settings page, which shows one of two sub-pages, the observation list or the
 * scan list, and carries the video and home-page switches. The sub-pages are created once in the
 * constructor and kept in workItems_, keyed by VideoSettingsListItem. Choosing a list closes the
 * current sub-page and opens the matching one. Each toggle writes into the settings handler's
 * AscSettings or VideoSettings, saves that settings group and raises PropertyChanged. The custom
 * sort toggles also ask both sub-pages to refresh, and HideHomeObservation also broadcasts a
 * SettingsChangedMessage. On opening, the favourites flag is read from application settings and
 * pushed down to both sub-pages.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.ViewModels;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler.Settings;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging;
using Tallavel.Access.DomainLogic.Miscellaneous.Messaging.Messages;

namespace Tallavel.Access.Concierge.ViewModels.Settings
{
    public sealed class ConciergeCameraSettingsWorkItemPageViewModel : WorkItemPageBaseViewModel
    {
        #region Private Fields

        private readonly ISettingsHandler                 settingsHandler_;
        private readonly IMessageManager                  messageManager_;
        /// <summary>
        /// Holds exactly the two entries added in the constructor. Indexing it with any other
        /// VideoSettingsListItem throws KeyNotFoundException.
        /// </summary>
        private readonly ConcurrentDictionary<VideoSettingsListItem, CameraSettingsListSubWorkItemPageViewModel> workItems_ = new ConcurrentDictionary<VideoSettingsListItem, CameraSettingsListSubWorkItemPageViewModel>();

        private bool         isFavoriteEnabled_;
        private CameraSettingsListSubWorkItemPageViewModel selectedSubPage_;
        /// <summary>
        /// Starts true, so DisplayFavoriteFilter follows IsFavoriteEnabled alone until the view
        /// sets this to false.
        /// </summary>
        private bool isCustomLiveModeDisplayed_ = true;
        private VideoSettingsListItem selectedVideoSettingsList_;

        #endregion

        #region Construction

        public ConciergeCameraSettingsWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher, ISettingsHandler settingsHandler, IMessageManager messageManager,
                                                            IClientSharedViewModelFactory clientSharedViewModelFactory, IAscViewModelFactory ascViewModelFactory)
            : base(logger, dispatcher)
        {
            settingsHandler_ = settingsHandler;
            messageManager_  = messageManager;

            var observationPageViewModel = clientSharedViewModelFactory.CreateCameraSettingsObservationListWorkItemPageViewModel();
            workItems_.TryAdd(VideoSettingsListItem.Observation, observationPageViewModel);

            var scanPageViewModel = ascViewModelFactory.CreateConciergeCameraSettingsScanListWorkItemPageViewModelModel();
            workItems_.TryAdd(VideoSettingsListItem.Scan, scanPageViewModel);

            ChangeScanListUtilizedCommand =
                new SmartRelayCommand<ScanMode>(param => { ScanMode = param; });
     
            ChangeVideoSettingsListItemCommand =
                new SmartRelayCommand<VideoSettingsListItem>(param => { SelectedVideoSettingsList = param; });

            // The setter already selects and opens the observation page. The next line assigns the
            // same instance, so the Equals guard returns early and the page is not opened twice.
            SelectedVideoSettingsList = VideoSettingsListItem.Observation;
            SelectedSubPage = workItems_[selectedVideoSettingsList_];
        }

        #endregion

        #region Public Properties

        public ICommand ChangeScanListUtilizedCommand { get; }

        public ICommand ChangeVideoSettingsListItemCommand { get; }

        /// <inheritdoc />
        public override string DisplayName
        {
            get => nameof(ConciergeCameraSettingsWorkItemPageViewModel);
        }

        public CameraSettingsListSubWorkItemPageViewModel SelectedSubPage
        {
            get => selectedSubPage_;
            set
            {
                // Selecting the page that is already shown does nothing, so it is not closed and
                // reopened.
                if (Equals(value, selectedSubPage_))
                {
                    return;
                }

                // The old page is closed before the new one opens. On the first assignment there
                // is no old page, so the null-conditional call skips it.
                selectedSubPage_?.PageClosing(false);
                selectedSubPage_ = value;
                selectedSubPage_?.PageOpening();
                OnPropertyChanged(nameof(SelectedSubPage));
            }
        }

        public VideoSettingsListItem SelectedVideoSettingsList
        {
            get => selectedVideoSettingsList_;
            set
            {
                // No equality check here; re-selecting the same list reaches SelectedSubPage,
                // whose own guard stops a reopen.
                selectedVideoSettingsList_ = value;
                OnPropertyChanged(nameof(SelectedVideoSettingsList));

                SelectedSubPage = workItems_[value];
            }
        }

        public bool HideHomeObservation
        {
            get => settingsHandler_.AscSettings.HideHomeObservation;
            set
            {
                settingsHandler_.AscSettings.HideHomeObservation = value;
                // Saved before the message goes out, and the message carries the new value as its
                // BooleanValue.
                settingsHandler_.Save(AvailableSetting.AccessSettings);

                SendMessage(ChangedSetting.HideHomeObservationPage, value);

                OnPropertyChanged(nameof(HideHomeObservation));
            }
        }

        public bool ShowHomeFavoritesOnly
        {
            get => settingsHandler_.AscSettings.ShowHomeFavoritesOnly;
            set
            {
                settingsHandler_.AscSettings.ShowHomeFavoritesOnly = value;
                OnPropertyChanged(nameof(ShowHomeFavoritesOnly));
                
                settingsHandler_.Save(AvailableSetting.AccessSettings);
                OnPropertyChanged(nameof(ShowHomeFavoritesOnly));
            }
        }

        public bool LiveModeFavoritesOnly
        {
            get => settingsHandler_.VideoSettings.LiveModeFavoritesOnly;
            set
            {
                settingsHandler_.VideoSettings.LiveModeFavoritesOnly = value;
                settingsHandler_.Save(AvailableSetting.VideoSettings);
                OnPropertyChanged(nameof(LiveModeFavoritesOnly));
            }
        }

        public ScanMode ScanMode
        {
            get => settingsHandler_.VideoSettings.ScanMode;
            set
            {
                settingsHandler_.VideoSettings.ScanMode = value;
                settingsHandler_.Save(AvailableSetting.VideoSettings);

                OnPropertyChanged(nameof(ScanMode));
                // IsCustomScanEnabled is derived from ScanMode and has no setter, so it needs its
                // own notification here.
                OnPropertyChanged(nameof(IsCustomScanEnabled));
            }
        }

        public bool IsCustomScanEnabled
        {
            // Inside the getter, ScanMode is the property value, compared with the Custom member
            // of the ScanMode enum.
            get => ScanMode.Equals(ScanMode.Custom);
        }

        public bool IsCustomLiveModeDisplayed
        {
            get => isCustomLiveModeDisplayed_;
            set
            {
                isCustomLiveModeDisplayed_ = value;
                OnPropertyChanged(nameof(IsCustomLiveModeDisplayed));
                // DisplayFavoriteFilter depends on both this flag and IsFavoriteEnabled, so both
                // setters raise it.
                OnPropertyChanged(nameof(DisplayFavoriteFilter));
            }
        }

        public bool UseCustomSortInLiveMode
        {
            get => settingsHandler_.VideoSettings.UseCustomSortInLiveMode;
            set
            {
                settingsHandler_.VideoSettings.UseCustomSortInLiveMode = value;
                settingsHandler_.Save(AvailableSetting.VideoSettings);

                OnPropertyChanged(nameof(UseCustomSortInLiveMode));

                // Each sub-page re-reads the sort flags. On the scan page this renumbers every
                // ScanIndex and stores the cameras.
                UpdateSubPages();
            }
        }

        public bool UseCustomSortInScanMode
        {
            get => settingsHandler_.VideoSettings.UseCustomSortInScanMode;
            set
            {
                settingsHandler_.VideoSettings.UseCustomSortInScanMode = value;
                settingsHandler_.Save(AvailableSetting.VideoSettings);

                OnPropertyChanged(nameof(UseCustomSortInScanMode));

                // Both sub-pages are updated, not only the one on screen, so a hidden page is
                // current when it is selected.
                UpdateSubPages();
            }
        }

        public int ScanChangeInterval
        {
            get => settingsHandler_.VideoSettings.ScanChangeInterval;
            set
            {
                settingsHandler_.VideoSettings.ScanChangeInterval = value;
                // Stored as given, with no range check in this property.
                settingsHandler_.Save(AvailableSetting.VideoSettings);

                OnPropertyChanged(nameof(ScanChangeInterval));
            }
        }

        public bool IsFavoriteEnabled
        {
            get => isFavoriteEnabled_;
            set
            {
                isFavoriteEnabled_ = value;
                OnPropertyChanged(nameof(IsFavoriteEnabled));
                OnPropertyChanged(nameof(DisplayFavoriteFilter));

                foreach (var sub_page  in workItems_)
                {
                    // Both sub-pages always get the same flag as this page.
                    sub_page.Value.IsFavoriteEnabled = value;
                }
            }
        }

        public bool DisplayFavoriteFilter
        {
            get => IsFavoriteEnabled && IsCustomLiveModeDisplayed;
        }

        public override void PageOpening()
        {
            // Read again on every opening, so a change to the application setting shows up the
            // next time the page is opened.
            IsFavoriteEnabled = settingsHandler_.ApplicationSettings.EnableFavorites;
        }

        #endregion

        #region Private Methods

        private void SendMessage(ChangedSetting changedSetting, bool? value = null)
        {
            // A null value leaves BooleanValue unset, so the message then reports only which
            // setting changed.
            var message = SettingsChangedMessage.Create(this, changedSetting);

            if (value != null)
            {
                message.BooleanValue = value.Value;
            }

            messageManager_.Send(message);
        }

        private void UpdateSubPages()
        {
            foreach (var workItem in workItems_)
            {
                workItem.Value.UpdateCameraListView();
            }
        }

        #endregion
    }
}
