namespace Tallavel.Access.Commons.ActiveCameraArea.ViewModels
{
    #region usings

    using System.Collections.Generic;
    using System.Linq;
    using Tallavel.Access.BusinessLogic;
    using Tallavel.Access.BusinessLogic.VideoHandling;
    using Tallavel.Access.Commons.Video.ViewModels;
    using Tallavel.Access.VideoPlugin.Controls;
    using Tallavel.Access.Logging;
    using Tallavel.Access.Commons.Other;

    #endregion usings

    /// <summary>
    /// Live camera area shown in horizontal two-video mode, with IsActiveCameraArea set on its
    /// mode.
    /// </summary>
    public class ActiveCameraAreaViewModel : VideoListBaseViewModel
    {
        public ActiveCameraAreaViewModel(IBusinessHandlerFactory businessHandlerFactory, IApplicationStateHandler applicationStateHandler)
            : base(businessHandlerFactory, applicationStateHandler)
        {
            Logger.Info("Initiating new instance");
            this.CurrentVideoMode = new VideoMode(VideoDisplayMode.HorizontalTwoVideoMode)
            {
                IsActiveCameraArea = true
            };
        }

        public override string DisplayName => "ActiveCameraAreaViewModel";

        /// <summary>
        /// Gets or sets the <see cref="VideoControl" /> which is part of the currently active <see cref="VideoMode" />
        /// </summary>
        public VideoControl FirstVideoDisplay
        {
            // Reads slot 0. Indexing throws if CurrentVideoDisplays has fewer entries.
            get => this.CurrentVideoDisplays[0];

            set
            {
                // object.Equals also handles null. Assigning the same control again changes
                // nothing and raises no notification.
                if (Equals(this.FirstVideoDisplay, value))
                {
                    return;
                }
                this.ApplyVideoDisplayUpdate(value, 0);
                this.OnPropertyChanged(nameof(this.FirstVideoDisplay));
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="VideoControl" /> which is part of the currently active <see cref="VideoMode" />
        /// </summary>
        public VideoControl SecondVideoDisplay
        {
            get => this.CurrentVideoDisplays[1];

            set
            {
                if (Equals(this.SecondVideoDisplay, value))
                {
                    return;
                }
                this.ApplyVideoDisplayUpdate(value, 1);
                this.OnPropertyChanged(nameof(this.SecondVideoDisplay));
            }
        }

        public override void PageWillBeOpened()
        {
            // Marshals to the UI thread and takes the same lock as PageWillBeClosed, so an open
            // and a close never interleave.
            if (this.Dispatcher.CheckAccess())
            {
                lock (this.SyncObject)
                {
                    base.PageWillBeOpened();

                    // Both scroll directions are enabled together only when there are more than
                    // two cameras. For example, 3 cameras enable both and 2 disable both.
                    this.CanScrollLeft = this.CanScrollRight = this.AvailableCameras.Count > 2;
                    this.OnPropertyChanged(nameof(this.CameraCount));
                }
            }
            else
            {
                this.Dispatcher.BeginInvoke(new System.Action(this.PageWillBeOpened));
            }
        }

        public override void PageWillBeClosed()
        {
            lock (this.SyncObject)
            {
                base.PageWillBeClosed();
            }
        }

        /// <summary>
        /// Checks whether the <see cref="ActiveCameraAreaViewModel" /> has a valid state and is ready to operate.
        /// </summary>
        /// <returns><see langword="true" /> if the state is valid and <see langword="false" /> otherwise.</returns>
        public override bool IsValid()
        {
            return true;
        }

        #region BaseClassHandling

        /// <summary>
        /// Switches the cameras according to the <see cref="SwitchingDirection" /> and ensures that paging indicators are set correctly.
        /// </summary>
        /// <param name="direction">The direction of the camera switch operation.</param>
        protected override void SwitchCameras(SwitchingDirection direction)
        {
            base.SwitchCameras(direction);

            this.CanScrollLeft = this.AvailableCameras.Count > 2;
            this.CanScrollRight = this.AvailableCameras.Count > 2;
            this.OnPropertyChanged(nameof(this.CameraCount));
        }

        /// <summary>
        /// Gets the list of camera view models that are shown to the user based on filter settings
        /// and sort index.
        /// </summary>
        /// <returns>A List of camera view models that should be displayed depending on configuration.</returns>
        protected override IEnumerable<CameraViewModel> BuildCameraList()
        {
            var videoSettings = this.SettingsHandler.VideoSettings;

            // Filters first, then optionally sorts. OrderBy is stable, so cameras with equal
            // SortIndex keep their filtered order.
            var filteredList = videoSettings.ShowHomeFavoritesOnly
                ? this.FullCameraList.Where(cam => cam.IsFavorite).ToList()
                : this.FullCameraList.ToList();

            Logger.Debug("ActiveCameraAreaViewModel: FullCameraList '{0}' => ShowFavoritesOnly '{1}', ResultingCameraList '{2}'", this.FullCameraList.Count, videoSettings.ShowHomeFavoritesOnly, filteredList.Count);

            return videoSettings.UseCustomSortInLiveMode
                ? filteredList.OrderBy(cvm => cvm.SortIndex).ToList()
                : filteredList;
        }

        /// <summary>
        /// Adds camera view models to the list of available cameras.
        /// </summary>
        /// <param name="addedCameras">A list of camera view models that should be added.</param>
        protected override void AddCameraViewModels(IReadOnlyList<CameraViewModel> addedCameras)
        {
            if (addedCameras != null)
            {
                Logger.Trace("ActiveCameraAreaViewModel: Adding '{0}' cameras, '{1}' already exist in AvailableCameras", addedCameras.Count, this.AvailableCameras.Count);

                // This rebuilds from the filtered FullCameraList, not from addedCameras.
                // addedCameras only gates the loop and is logged. A null argument still raises the
                // CameraCount notification.
                foreach (var cvm in this.SettingsHandler.VideoSettings.ShowHomeFavoritesOnly
                    ? this.FullCameraList.Where(cam => cam.IsFavorite).ToList()
                    : this.FullCameraList.ToList())
                {
                    if (!this.AvailableCameras.Contains(cvm))
                    {
                        this.AvailableCameras.Add(cvm);
                    }
                    else
                    {
                        Logger.Trace("ActiveCameraAreaViewModel: Camera '{0}' already available in list", cvm.Key);
                    }
                }
            }

            Logger.Debug("ActiveCameraAreaViewModel: AvailableCameras contains '{0}' cameras.", this.AvailableCameras.Count);
            this.OnPropertyChanged(nameof(this.CameraCount));
        }

        /// <summary>
        /// Removes camera view models from the list of available cameras.
        /// </summary>
        /// <param name="removedCameras">A list of camera view models that should be removed from the list.</param>
        protected override void RemoveCameraViewModels(IReadOnlyList<CameraViewModel> removedCameras)
        {
            if (removedCameras != null)
            {
                Logger.Trace("ActiveCameraAreaViewModel: Removing '{0}' cameras", removedCameras.Count);
                foreach (var cvm in removedCameras)
                {
                    // Every removed camera is marked NoService, even when it is not in
                    // AvailableCameras. A stream is cancelled only for cameras that are currently
                    // visible.
                    cvm.VideoAvailability = VideoAvailability.NoService;

                    if (this.AvailableCameras.Contains(cvm))
                    {
                        this.AvailableCameras.Remove(cvm);
                    }

                    if (this.VisibleCameras.Contains(cvm))
                    {
                        this.VideoStreamHandler.CancelVideoStream(cvm.SystemId, cvm.Entity, out _, false);
                    }
                }
            }

            Logger.Debug("ActiveCameraAreaViewModel: AvailableCameras contains '{0}' cameras.", this.AvailableCameras.Count);
            this.OnPropertyChanged(nameof(this.CameraCount));
        }

        #endregion BaseClassHandling
    }
}
