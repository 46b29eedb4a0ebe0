/*
 * Derives layout figures for the live video page from one VideoDisplayMode: whether the order is
 * kept, how many cameras each scroll step swaps, how many cameras are visible and how many
 * snapshots to show. Each derived property is computed on every read from VideoLiveMode.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.ClientShared.ViewModels.Video;

public class VideoMode : INotifyPropertyChanged
{
    public VideoMode(VideoDisplayMode mode)
    {
        VideoLiveMode = mode;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public VideoDisplayMode VideoLiveMode { get; set; }
    /// <summary>
    /// Only the four-video layout reports false; every other value, including unknown ones, reports
    /// true.
    /// </summary>
    public bool IsOrdered
    {
        get
        {
            switch (VideoLiveMode)
            {
                case VideoDisplayMode.None:
                    return true;
                case VideoDisplayMode.SingleVideoMode:
                    return true;
                case VideoDisplayMode.VerticalTwoVideoMode:
                    return true;
                case VideoDisplayMode.HorizontalTwoVideoMode:
                    return true;
                case VideoDisplayMode.FourVideoMode:
                    return false;
                default:
                    return true;
            }
        }
    }
    
    /// <summary>
    /// Cameras exchanged per scroll step: 2 in the four-video layout, 1 in the single and two-video
    /// layouts, and 0 for None or unknown values.
    /// </summary>
    public int SwitchingCameraCount
    {
        get
        {
            switch (VideoLiveMode)
            {
                case VideoDisplayMode.None:
                    return 0;
                case VideoDisplayMode.SingleVideoMode:
                    return 1;
                case VideoDisplayMode.HorizontalTwoVideoMode:
                    return 1;
                case VideoDisplayMode.VerticalTwoVideoMode:
                    return 1;
                case VideoDisplayMode.FourVideoMode:
                    return 2;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Number of video tiles in the layout, and 0 for None or any value not listed.
    /// </summary>
    public int VisibleCameraCount
    {
        get
        {
            switch (VideoLiveMode)
            {
                case VideoDisplayMode.None:
                    return 0;
                case VideoDisplayMode.SingleVideoMode:
                    return 1;
                case VideoDisplayMode.HorizontalTwoVideoMode:
                    return 2;
                case VideoDisplayMode.VerticalTwoVideoMode:
                    return 2;
                case VideoDisplayMode.FourVideoMode:
                    return 4;
                default:
                    return 0;
            }
        }
    }

    public bool IsActiveCameraArea { get; set; }

    /// <summary>
    /// Eleven snapshot slots in single-video mode and four in every other mode, including None.
    /// </summary>
    public int MaxSnapshotDisplay
    {
        get 
        { 
            if (VideoLiveMode == VideoDisplayMode.SingleVideoMode)
            {
                return 11;
            }
            return 4;
        }
    }
    
    public bool IsScanMode { get; set; }

    /// <summary>
    /// CallerMemberName supplies the calling property's name when no name is passed.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
