/*
 * Keeps a sorted list of camera view models for one camera filter and shows a sliding window of
 * them in VisibleCameras, starting and stopping an observation stream for each camera as it enters
 * or leaves the window. PageOpening merges the filtered camera list into the existing list, fills
 * the window from index 0 and sets the scroll flags; PageClosing stops the visible streams and
 * clears both collections. The left and right commands move the window: Active and Scan filters
 * swap one camera and wrap around the list ends, while Observe shifts by one, or by two when four
 * cameras are shown. Each visible camera also carries its ten newest image memory records,
 * refreshed on the dispatcher thread whenever the handler reports changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Ninject.Extensions.Logging;
using Tallavel.Access.ClientShared.ComponentModel;
using Tallavel.Access.DomainLogic.ComponentModel;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Handler.CameraHandler;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;
using Tallavel.Access.DomainLogic.Handler.StreamHandler;
using Tallavel.Access.DomainLogic.Miscellaneous;
using SharedData = Tallavel.Access.DomainLogic.Handler.SharedData;

namespace Tallavel.Access.ClientShared.ViewModels.Video;

internal class LiveVideoBaseViewModel : NotificationLoggingBase, ILiveVideoViewModel
{
    /// <summary>
    /// Master list in display order; VisibleCameras always holds instances taken from it, so
    /// IndexOf on this list gives each visible camera's position.
    /// </summary>
    private readonly List<CameraViewModel> cameraViewModelList_ = new List<CameraViewModel>();
    private readonly ICameraHandler cameraHandler_;
    private readonly IStreamHandler streamHandler_;
    private readonly IImageMemoryHandler imageMemoryHandler_;
    private readonly SharedData sharedData_;
    private readonly Dispatcher dispatcher_;
    private int availableCameras_;
    /// <summary>
    /// ANDed into CanScrollLeft and CanScrollRight so both read false while a scroll command runs.
    /// </summary>
    private bool isScrollingAllowed_ = true;
    private bool canScrollRight_;
    private bool canScrollLeft_;
    private bool isSnapshotPossible_;
    private int firstVisibleCameraIndex_;
    private int lastVisibleCameraIndex_;

    public LiveVideoBaseViewModel(ILogger logger, ISessionContainer sessionContainer, CameraListFilter currentCameraFilter, SharedData sharedData, Dispatcher dispatcher) : base(logger)
    {
        cameraHandler_ = sessionContainer.GetCameraHandler();
        streamHandler_ = sessionContainer.GetStreamHandler();
        imageMemoryHandler_ = sessionContainer.GetImageMemoryHandler();
        CurrentCameraFilter = currentCameraFilter;
        dispatcher_ = dispatcher;
        sharedData_ = sharedData;

        // Every listed filter gets a window of one camera; any other filter value leaves
        // MaxVisibleCameras at 0.
        switch (currentCameraFilter)
        {
            case CameraListFilter.ScanCameras:
            case CameraListFilter.ActiveCameras:
                MaxVisibleCameras = 1;
                break;
            case CameraListFilter.ObserveCameras:
                MaxVisibleCameras = 1;
                break;
        }

        LeftButtonCommand = new SmartRelayCommand(ExecuteLeftButtonCommand);
        RightButtonCommand = new SmartRelayCommand(ExecuteRightButtonCommand);
    }

    public event EventHandler VisibleCamerasUpdated;
    public ICommand LeftButtonCommand { get; }
    public ICommand RightButtonCommand { get; }

    public int AvailableCameras
    {
        get => availableCameras_;
        set => SetProperty(ref availableCameras_, value);
    }

    public int FirstVisibleCameraIndex
    {
        get => firstVisibleCameraIndex_;
        set => SetProperty(ref firstVisibleCameraIndex_, value);
    }

    public int LastVisibleCameraIndex
    {
        get => lastVisibleCameraIndex_;
        set => SetProperty(ref lastVisibleCameraIndex_, value);
    }

    public int MaxVisibleCameras { get; set; }

    public ObservableCollection<CameraViewModel> VisibleCameras { get; } = new ObservableCollection<CameraViewModel>();

    public List<CameraViewModel> CameraViewModelList => cameraViewModelList_;

    public CameraListFilter CurrentCameraFilter { get; }

    public bool CanScrollRight
    {
        // The stored flag counts only while scrolling is allowed, so the setter can change the
        // flag mid-scroll without the button turning on.
        get => canScrollRight_ && isScrollingAllowed_;
        set => SetProperty(ref canScrollRight_, value);
    }

    public bool CanScrollLeft
    {
        get => canScrollLeft_ && isScrollingAllowed_;
        set => SetProperty(ref canScrollLeft_, value);
    }

    public bool IsSnapshotPossible
    {
        get => isSnapshotPossible_;
        set => SetProperty(ref isSnapshotPossible_, value);
    }

    public void PageClosing(bool isShutDown = false)
    {
        // Unhooked on every close, although PageOpening hooks it only for filters other than Scan
        // and Active.
        imageMemoryHandler_.ImageMemoryRecordListUpdated -= ImageMemoryHandler__ImageMemoryRecordListUpdated;

        // Iterates a copy so the stop loop does not run over the collection that is cleared just
        // after.
        foreach (CameraViewModel cameraViewModel in VisibleCameras.ToArray())
        {
            streamHandler_.StopObservation(cameraViewModel.Key);
        }

        VisibleCameras.Clear();
        cameraViewModelList_.Clear();
    }

    public void PageOpening()
    {
        FillCameraViewModelList();
        FillVisibleCameras(0);
        UpdateListProperties();

        // Scan wraps at both ends, so both directions open once there are two cameras. Active also
        // wraps but opens both only when some cameras are hidden. Other filters start at index 0
        // and do not wrap, so only right can open, and only they follow image memory updates.
        switch (CurrentCameraFilter)
        {
            case CameraListFilter.ScanCameras:
                if (AvailableCameras > 1)
                {
                    CanScrollRight = true;
                    CanScrollLeft = true;
                }
                else
                {
                    CanScrollRight = false;
                    CanScrollLeft = false;
                }
                break;
            case CameraListFilter.ActiveCameras:
                CanScrollLeft = cameraViewModelList_.Count > VisibleCameras.Count;
                CanScrollRight = cameraViewModelList_.Count > VisibleCameras.Count;
                break;
            default:
                CanScrollLeft = false;
                CanScrollRight = MaxVisibleCameras < cameraViewModelList_.Count;
                imageMemoryHandler_.ImageMemoryRecordListUpdated += ImageMemoryHandler__ImageMemoryRecordListUpdated;
                break;
        }
    }

    public void UpdateVisibleCameras(CameraViewModel firstCameraViewModelToDisplay)
    {
        // A null or unknown camera starts the window at index 0.
        int firstVisibleCameraIndex = 0;

        if (firstCameraViewModelToDisplay != null)
        {
            firstVisibleCameraIndex = cameraViewModelList_.IndexOf(firstCameraViewModelToDisplay);
            if (firstVisibleCameraIndex < 0)
            {
                firstVisibleCameraIndex = 0;
            }
        }

        FillVisibleCameras(firstVisibleCameraIndex);
        UpdateListProperties();

        if (!VisibleCameras.Any())
        {
            CanScrollLeft = false;
            CanScrollRight = false;
            return;
        }

        // The flags here come from the real window edges with no wrap, whatever the filter. For
        // example, with five cameras and indices 3 to 4 shown, left is true and right is false
        // because 4 + 1 is not below 5.
        CameraViewModel firstCameraVisibleInList = VisibleCameras.First();
        int firstListIndex = cameraViewModelList_.IndexOf(firstCameraVisibleInList);
        CanScrollLeft = firstListIndex > 0;

        CameraViewModel lastCameraVisibleInList = VisibleCameras.Last();
        int lastListIndex = cameraViewModelList_.IndexOf(lastCameraVisibleInList);
        CanScrollRight = (lastListIndex + 1) < cameraViewModelList_.Count;
    }

    /// <summary>
    /// Merges the filtered result into the existing list by Key instead of replacing it, so cameras
    /// that stay keep their view model instances and state. ToDictionary throws if two cameras
    /// share a Key. On failure the list is left as it was and only the flags and count are reset.
    /// </summary>
    private void FillCameraViewModelList()
    {
        ObservableCollection<CameraViewModel> newCameraList = new ObservableCollection<CameraViewModel>();
        var filterCameraResult = cameraHandler_.FilterCameraList(CurrentCameraFilter, newCameraList);

        VisibleCameras.Clear();
        if (filterCameraResult.IsFailure)
        {
            CanScrollRight = false;
            CanScrollLeft = false;
            AvailableCameras = 0;
            return;
        }

        Dictionary<string, CameraViewModel> oldList = cameraViewModelList_.ToDictionary(x => x.Key, x => x);
        Dictionary<string, CameraViewModel> newList = newCameraList.ToDictionary(x => x.Key, x => x);

        // remove
        string[] keysToRemove = oldList.Keys.Except(newList.Keys).ToArray();
        foreach (string itemToRemove in keysToRemove)
        {
            cameraViewModelList_.Remove(oldList[itemToRemove]);
        }

        // add
        string[] keysToAdd = newList.Keys.Except(oldList.Keys).ToArray();
        foreach (string cameraKeyToAdd in keysToAdd)
        {
            cameraViewModelList_.Add(newList[cameraKeyToAdd]);
        }

        SortCameraViewModelList(CurrentCameraFilter);
    }

    /// <summary>
    /// Rebuilds the window from firstVisibleCameraIndex, then stops streams only for cameras that
    /// dropped out. Cameras still shown are re-added, so StartObservation is called again for them.
    /// The size check runs after each add, so one camera is shown whenever any exists at or past
    /// the start, even with MaxVisibleCameras at 0. For example, five cameras, a maximum of 2 and a
    /// start of 3 show indices 3 and 4, and a start of 4 shows only index 4.
    /// </summary>
    private void FillVisibleCameras(int firstVisibleCameraIndex)
    {
        CameraViewModel[] previouslyVisibleCameras = VisibleCameras.ToArray();

        VisibleCameras.Clear();
        foreach (CameraViewModel cameraViewModel in cameraViewModelList_)
        {
            if (cameraViewModelList_.IndexOf(cameraViewModel) < firstVisibleCameraIndex)
            {
                continue;
            }

            AddToVisibleCameras(cameraViewModel, true);

            if (VisibleCameras.Count >= MaxVisibleCameras)
            {
                break;
            }
        }

        // Cameras that left the window have their streams stopped; cameras still shown keep theirs.
        foreach (CameraViewModel cameraViewModel in previouslyVisibleCameras.Except(VisibleCameras))
        {
            streamHandler_.StopObservation(cameraViewModel.Key);
        }

        OnVisibleCamerasUpdated();
    }

    protected virtual void OnVisibleCamerasUpdated()
    {
        VisibleCamerasUpdated?.Invoke(this, EventArgs.Empty);
    }

    private void ExecuteRightButtonCommand()
    {
        if (!CanScrollRight)
        {
            return;
        }

        // Disabling before the switch and enabling after makes a second press during the scroll
        // hit the guard above and return.
        ControlScrollAllowed(false);

        switch (CurrentCameraFilter)
        {
            case CameraListFilter.ActiveCameras:
            case CameraListFilter.ScanCameras:
                ActiveCameraAreaOrCameraScanScrollRight();
                break;
            case CameraListFilter.ObserveCameras:
                CameraObservationAreaScrollRight();
                break;
        }

        UpdateListProperties();
        OnVisibleCamerasUpdated();
        ControlScrollAllowed(true);
    }

    private void ExecuteLeftButtonCommand()
    {
        if (!CanScrollLeft)
        {
            return;
        }

        ControlScrollAllowed(false);

        switch (CurrentCameraFilter)
        {
            case CameraListFilter.ActiveCameras:
            case CameraListFilter.ScanCameras:
                ActiveCameraAreaOrCameraScanScrollLeft();
                break;
            case CameraListFilter.ObserveCameras:
                CameraObservationAreaScrollLeft();
                break;
        }

        UpdateListProperties();
        OnVisibleCamerasUpdated();
        ControlScrollAllowed(true);
    }

    /// <summary>
    /// Loads the camera's image memory before it becomes visible, then puts it at the back or front
    /// and asks for its stream. A failed start is only logged, so the camera stays in the window
    /// without a stream.
    /// </summary>
    private void AddToVisibleCameras(CameraViewModel cameraViewModel, bool append)
    {
        AddImageMemoryItemsToCameraViewModel(cameraViewModel);

        if (append)
        {
            VisibleCameras.Add(cameraViewModel);
        }
        else
        {
            VisibleCameras.Insert(0, cameraViewModel);
        }

        Logger.Info("Requesting observation stream from camera '{0}'", cameraViewModel);

        Result startObservationResult = streamHandler_.StartObservation(cameraViewModel.Key, cameraViewModel.IsObservable);
        if (startObservationResult.IsFailure)
        {
            Logger.Warn("StartObservation for '{0}' failed: {1}", cameraViewModel.Key, startObservationResult.Error);
        }
    }

    private void RemoveFromVisibleCameras(CameraViewModel cameraViewModel)
    {
        if (cameraViewModel == null)
        {
            Logger.Warn("Unable to remove a 'null' CameraViewModel");
            return;
        }

        VisibleCameras.Remove(cameraViewModel);

        Logger.Info("Stopping observation stream from camera '{0}'", cameraViewModel);
        streamHandler_.StopObservation(cameraViewModel.Key);
    }

    /// <summary>
    /// Adds the camera after the last visible one, wrapping to index 0 past the end, then drops the
    /// first. For example, with A, B and C and only C shown, the index 3 wraps to 0, A is added and
    /// C is removed, so A is shown.
    /// </summary>
    private void ActiveCameraAreaOrCameraScanScrollRight()
    {
        int index = cameraViewModelList_.IndexOf(VisibleCameras.Last()) + 1;
        if (index >= cameraViewModelList_.Count)
        {
            index = 0;
        }

        CameraViewModel cameraViewModel = cameraViewModelList_[index];
        AddToVisibleCameras(cameraViewModel, true);
        RemoveFromVisibleCameras(VisibleCameras.First());
    }

    /// <summary>
    /// Shifts the window right by one, or by two in four-camera mode, and predicts CanScrollRight
    /// from the new first index. For example, six cameras with 0 to 3 shown: the first index
    /// becomes 2, and 2 + 4 &lt; 6 is false. Then 4 is added and 0 removed, and 5 is added and 1
    /// removed, leaving 2 to 5. When no camera lies past the end, the first is still removed and
    /// the window gets smaller.
    /// </summary>
    private void CameraObservationAreaScrollRight()
    {
        int lastIndex = cameraViewModelList_.IndexOf(VisibleCameras.Last());
        int firstIndex = cameraViewModelList_.IndexOf(VisibleCameras.First());

        if (MaxVisibleCameras == 4)
        {
            firstIndex += 2;
        }
        else
        {
            firstIndex++;
        }

        CanScrollRight = firstIndex + MaxVisibleCameras < cameraViewModelList_.Count;
        CanScrollLeft = true;

        int index = lastIndex + 1;
        if (index < cameraViewModelList_.Count)
        {
            CameraViewModel cameraViewModel = cameraViewModelList_[index];
            AddToVisibleCameras(cameraViewModel, true);
        }

        RemoveFromVisibleCameras(VisibleCameras.First());

        if (MaxVisibleCameras != 4)
        {
            return;
        }

        index += 1;

        if (index < cameraViewModelList_.Count)
        {
            CameraViewModel cameraViewModel = cameraViewModelList_[index];
            AddToVisibleCameras(cameraViewModel, true);
        }

        RemoveFromVisibleCameras(VisibleCameras.First());
    }

    /// <summary>
    /// Mirror of the right scroll: adds the camera before the first visible one at the front,
    /// wrapping to the last index below 0, then drops the last.
    /// </summary>
    private void ActiveCameraAreaOrCameraScanScrollLeft()
    {
        int index = cameraViewModelList_.IndexOf(VisibleCameras.First()) - 1;
        if (index < 0)
        {
            index = cameraViewModelList_.Count - 1;
        }

        CameraViewModel cameraViewModel = cameraViewModelList_[index];
        AddToVisibleCameras(cameraViewModel, false);
        RemoveFromVisibleCameras(VisibleCameras.Last());
    }

    /// <summary>
    /// Shifts left by one, or by two in four-camera mode. CanScrollLeft comes from the predicted
    /// first index, and the real first index is then read again for the adds. For example, with 2
    /// to 5 shown, the predicted index is 0, so left turns off. Then 1 is added and 5 removed, and
    /// 0 is added and 4 removed, leaving 0 to 3.
    /// </summary>
    private void CameraObservationAreaScrollLeft()
    {
        int firstIndex = cameraViewModelList_.IndexOf(VisibleCameras.First());

        if (MaxVisibleCameras == 4)
        {
            firstIndex -= 2;
        }
        else
        {
            firstIndex--;
        }

        CanScrollRight = true;
        CanScrollLeft = firstIndex > 0;

        firstIndex = cameraViewModelList_.IndexOf(VisibleCameras.First());
        var previousIndex = firstIndex - 1;
        if (previousIndex >= 0)
        {
            CameraViewModel cameraViewModel = cameraViewModelList_[previousIndex];
            AddToVisibleCameras(cameraViewModel, false);
        }

        RemoveFromVisibleCameras(VisibleCameras.Last());

        if (MaxVisibleCameras != 4)
        {
            return;
        }

        previousIndex -= 1;
        if (previousIndex >= 0)
        {
            CameraViewModel cameraViewModel = cameraViewModelList_[previousIndex];
            AddToVisibleCameras(cameraViewModel, false);
        }
        
        // Unlike the right scroll, the second removal only happens while the window is over its
        // maximum.
        if (VisibleCameras.Count > MaxVisibleCameras)
        {
            RemoveFromVisibleCameras(VisibleCameras.Last());
        }
    }

    /// <summary>
    /// Publishes 1-based positions of the window ends, or 0 when nothing is shown. For example,
    /// indices 2 and 3 of five cameras give a count of 5, a first of 3 and a last of 4.
    /// </summary>
    private void UpdateListProperties()
    {
        AvailableCameras = cameraViewModelList_.Count;

        CameraViewModel firstCamera = VisibleCameras.FirstOrDefault();
        if (firstCamera != null)
        {
            FirstVisibleCameraIndex = cameraViewModelList_.IndexOf(firstCamera) + 1;
        }
        else
        {
            FirstVisibleCameraIndex = 0;
        }

        CameraViewModel lastCamera = VisibleCameras.LastOrDefault();
        if (lastCamera != null)
        {
            LastVisibleCameraIndex = cameraViewModelList_.IndexOf(lastCamera) + 1;
        }
        else
        {
            LastVisibleCameraIndex = 0;
        }
    }

    private void AddImageMemoryItemsToCameraViewModel(CameraViewModel cameraViewModel)
    {
        // Newest first, at most ten records whose CameraEntityId matches the camera's Key.
        IEnumerable<ImageMemoryViewModel> cameraImageMemoryList = 
            imageMemoryHandler_.ImageMemoryRecordList
                .Where(x => x.CameraEntityId == cameraViewModel.Key)
                .OrderByDescending(x => x.TimeStamp)
                .Take(10);

        cameraViewModel.ImageMemoryListing.Clear();
        foreach (ImageMemoryViewModel record in cameraImageMemoryList)
        {
            cameraViewModel.ImageMemoryListing.Add(record);
        }
    }

    private void ImageMemoryHandler__ImageMemoryRecordListUpdated(object sender, EventArgs e)
    {
        // The listings are bound to the UI, so a call from another thread is queued onto the
        // dispatcher and this handler runs again there.
        if (dispatcher_.CheckAccess())
        {
            foreach (CameraViewModel cameraViewModel in VisibleCameras)
            {
                AddImageMemoryItemsToCameraViewModel(cameraViewModel);
            }
        }
        else
        {
            dispatcher_.BeginInvoke(new EventHandler(ImageMemoryHandler__ImageMemoryRecordListUpdated), sender, e);
        }
    }

    private void ControlScrollAllowed(bool allowScroll)
    {
        isScrollingAllowed_ = allowScroll;
        // Raised by hand because the getters depend on isScrollingAllowed_, which the property
        // setters do not track.
        OnPropertyChanged("CanScrollLeft");
        OnPropertyChanged("CanScrollRight");
    }

    /// <summary>
    /// The Observe and Scan filters can use their own index order when the matching video setting
    /// is on. Every other case sorts by DisplayName with an ordinal comparison.
    /// </summary>
    private void SortCameraViewModelList(CameraListFilter currentCameraFilter)
    {
        bool isCustomSorted = false;

        switch (currentCameraFilter)
        {
            case CameraListFilter.ObserveCameras:
                if (sharedData_.VideoSettings.UseCustomSortInLiveMode)
                {
                    cameraViewModelList_.Sort((x, y) => x.ObserveIndex.CompareTo(y.ObserveIndex));
                    isCustomSorted = true;
                }
                break;
            case CameraListFilter.ScanCameras:
                if (sharedData_.VideoSettings.UseCustomSortInScanMode)
                {
                    cameraViewModelList_.Sort((x, y) => x.ScanIndex.CompareTo(y.ScanIndex));
                    isCustomSorted = true;
                }
                break;
        }

        if (!isCustomSorted)
        {
            cameraViewModelList_.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal));
        }
    }
}
