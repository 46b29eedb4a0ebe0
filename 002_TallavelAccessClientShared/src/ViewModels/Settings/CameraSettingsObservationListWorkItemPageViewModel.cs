/*
 * Shows the observation list of cameras and lets the user reorder it. PageOpening asks the camera
 * handler for the observable cameras. It fills CameraListing ordered by ObserveIndex when custom
 * sort is on, and by display name otherwise. Drops and context menu actions change the order of
 * CameraListing. UpdateObservationSortIndex then writes each camera's position back as its
 * ObserveIndex and stores the camera data, so the next opening restores that order.
 */
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Tallavel.Access.ClientShared.ViewModels.Settings
{
    public class CameraSettingsObservationListWorkItemPageViewModel : CameraSettingsListSubWorkItemPageViewModel
    {
        private readonly SharedData sharedData_;

        public CameraSettingsObservationListWorkItemPageViewModel(ILogger logger, Dispatcher dispatcher,
            SharedData sharedData, ISettingsHandler settingsHandler, ISessionContainer sessionContainer, 
            IContextMenuFactory contextMenuFactory)
          : base(logger, dispatcher, settingsHandler, sessionContainer, contextMenuFactory)
        {
            sharedData_ = sharedData;

            DroppedCommand = new SmartRelayCommand<DragDropObject>(ExecuteDroppedCommand);
        }

        public override string DisplayName => "CameraSettingsObservationListWorkItemPageViewModel";

        /// <summary>
        /// Read from the video settings on every get and never cached, so the code raises a change
        /// for it wherever the setting may have changed.
        /// </summary>
        public bool IsCustomSortEnabled => SettingsHandler.VideoSettings.UseCustomSortInLiveMode;

        public override void UpdateCameraListView()
        {
            // The custom sort setting may have changed elsewhere. If it was turned off,
            // renumbering sets every ObserveIndex to -1. The list itself is not reordered here.
            OnPropertyChanged("IsCustomSortEnabled");

            UpdateObservationSortIndex();
        }

        public override void PageOpening()
        {
            var cameraViewModels = new ObservableCollection<CameraViewModel>();
            // Filtered into a separate collection first, so CameraListing can be cleared and
            // refilled in the chosen order.
            CameraHandler.FilterCameraList(CameraListFilter.Observable, cameraViewModels);


            CameraListing.Clear();
            if (IsCustomSortEnabled)
            {
                foreach (var entry in cameraViewModels.OrderBy(x => x.ObserveIndex))
                {
                    CameraListing.Add(entry);
                }
            }
            else
            {
                foreach (var entry in cameraViewModels.OrderBy(x => x.DisplayName))
                {
                    CameraListing.Add(entry);
                }
            }

            IsFavoriteEnabled = sharedData_.ApplicationSettings.EnableFavorites;

            OnPropertyChanged("IsCustomSortEnabled");

        }

        protected override void FillContextActions(CameraViewModel contextItem)
        {
            ContextActions.Clear();

            if (!IsContextMenuEnabled)
            {
                return;
            }

            // UpdateObservationSortIndex is passed as a callback, so menu actions that move
            // cameras can renumber and store the new order.
            foreach (var contextMenuItem in ContextMenuFactory.CreateContextMenu(contextItem, false, IsCustomSortEnabled, CameraListing, UpdateObservationSortIndex))
            {
                ContextActions.Add(contextMenuItem);
            }
        }


        /// <summary>
        /// Called when there was a drop.
        /// Moves the list items.
        /// </summary>
        private void ExecuteDroppedCommand(DragDropObject droppedDragDropObject)
        {
            if (!(droppedDragDropObject?.DragObject is CameraViewModel dragCameraViewModel) ||
                !(droppedDragDropObject.DropObject is CameraViewModel dropCameraViewModel))
            {
                return;
            }

            // Example: with [A, B, C], dropping C onto A gives dragIndex 2 and dropIndex 0. Move
            // yields [C, A, B], and renumbering then sets C=0, A=1, B=2.
            var dropIndex = CameraListing.IndexOf(dropCameraViewModel);
            var dragIndex = CameraListing.IndexOf(dragCameraViewModel);

            CameraListing.Move(dragIndex, dropIndex);

            UpdateObservationSortIndex();
        }

        /// <summary>
        /// Update the observation sort index of the cameras.
        /// </summary>
        private void UpdateObservationSortIndex()
        {
            // With custom sort off every camera gets -1, so the stored indices only carry an order
            // while custom sort is on.
            var localCameraListing = CameraListing.ToArray();
            for (var i = 0; i < localCameraListing.Length; i++)
            {
                var cameraViewModel = localCameraListing[i];
                cameraViewModel.ObserveIndex = IsCustomSortEnabled ? i : -1;
            }

            CameraHandler.StoreCameraData();
        }
    }
}
