/*
 * Shows every camera as a scan list whose order the user can change, and saves that order as a
 * per-camera ScanIndex. When custom scan sort is on, opening the page orders cameras by their
 * stored ScanIndex; otherwise it orders them by display name. Drag-and-drop through DroppedCommand
 * and moves made from the context menu both change CameraListing and then call
 * UpdateScanSortIndex. That method renumbers every camera from its list position and stores the
 * camera data. The parent settings page calls UpdateCameraListView when the sort setting changes,
 * so the view re-reads the flag and the stored indexes follow the new setting.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.ClientShared.Miscellaneous.ContextMenuFactory;
using Tallavel.Access.ClientShared.ViewModels.Settings;
using Tallavel.Access.ControlLibrary.Other.DragAndDrop;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.SettingsHandler;

namespace Tallavel.Access.Concierge.ViewModels.Settings
{
    public sealed class ConciergeCameraSettingsScanListWorkItemPageViewModelModel : CameraSettingsListSubWorkItemPageViewModel
    {
        #region Construction

        public ConciergeCameraSettingsScanListWorkItemPageViewModelModel(ILogger logger, Dispatcher dispatcher, ISettingsHandler settingsHandler,
                                                                         ISessionContainer sessionContainer, IContextMenuFactory contextMenuFactory)
            : base(logger, dispatcher, settingsHandler, sessionContainer, contextMenuFactory)
        {
            // The drop command is this page's only drag-and-drop entry point, and it routes each
            // drop to ExecuteDroppedCommand.
            DroppedCommand = new SmartRelayCommand<DragDropObject>(ExecuteDroppedCommand);
        }

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public override string DisplayName
        {
            get => nameof(ConciergeCameraSettingsScanListWorkItemPageViewModelModel);
        }

        public bool IsScanCustomSortEnabled
        {
            // Read from the video settings on every access with no cached copy, so bound views
            // only see a change once UpdateCameraListView raises PropertyChanged for it.
            get => SettingsHandler.VideoSettings.UseCustomSortInScanMode;
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public override void UpdateCameraListView()
        {
            OnPropertyChanged(nameof(IsScanCustomSortEnabled));

            // With custom sort turned off, renumbering sets every ScanIndex to -1. Turning it back
            // on numbers the cameras 0..n-1 in whatever order CameraListing currently has.
            UpdateScanSortIndex();
        }

        public override void PageOpening()
        {
            var cameraList = new ObservableCollection<CameraViewModel>();
            // The handler fills the passed collection, and the All filter means no camera is left
            // out of the scan list.
            CameraHandler.FilterCameraList(CameraListFilter.All, cameraList);

            // CameraListing is cleared and refilled in place, so anything bound to that instance
            // sees the new contents.
            CameraListing.Clear();

            if (IsScanCustomSortEnabled)
            {
                // OrderBy is stable, so cameras with equal ScanIndex keep the order the handler
                // gave them. For example, after custom sort was off, every camera holds -1.
                foreach (var vm in cameraList.OrderBy(x => x.ScanIndex))
                {
                    CameraListing.Add(vm);
                }
            }
            else
            {
                foreach (var vm in cameraList.OrderBy(x => x.DisplayName))
                {
                    CameraListing.Add(vm);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <inheritdoc />
        protected override void FillContextActions(CameraViewModel contextItem)
        {
            // Cleared before the enabled check, so a disabled menu never keeps actions built for
            // an earlier item.
            ContextActions.Clear();

            if (!IsContextMenuEnabled)
            {
                return;
            }

            // The factory gets the live CameraListing and UpdateScanSortIndex as its callback, so
            // a move made from the menu is renumbered and stored the same way as a drop.
            foreach (var item in ContextMenuFactory.CreateContextMenu(contextItem, isScanListContextMenu: true, isCustomSortEnabled: IsScanCustomSortEnabled, sourceCollection: CameraListing,
                                                                      updateCallback: UpdateScanSortIndex))
            {
                ContextActions.Add(item);
            }
        }

        private void ExecuteDroppedCommand(DragDropObject droppedDragDropObject)
        {
            // Drops where the payload is null, or where either end is not a camera, are ignored.
            if (!(droppedDragDropObject?.DragObject is CameraViewModel sourceItem) ||
                !(droppedDragDropObject.DropObject is CameraViewModel targetItem))
            {
                return;
            }

            var targetIdx = CameraListing.IndexOf(targetItem);
            var sourceIdx = CameraListing.IndexOf(sourceItem);


            // Move removes the item at sourceIdx and inserts it at targetIdx. For example,
            // dropping index 0 onto index 2 in [A,B,C] gives [B,C,A].
            CameraListing.Move(sourceIdx, targetIdx);
            UpdateScanSortIndex();
        }

        private void UpdateScanSortIndex()
        {
            // Positions come from a snapshot of the current order. [B,C,A] becomes B=0, C=1, A=2
            // when custom sort is on, and all -1 when it is off.
            var cameras = CameraListing.ToArray();
            for (var i = 0; i < cameras.Length; i++)
            {
                cameras[i].ScanIndex = IsScanCustomSortEnabled ? i : -1;
            }

            // Stored after every renumbering, so the order survives reopening the page.
            CameraHandler.StoreCameraData();
        }

        #endregion
    }
}
