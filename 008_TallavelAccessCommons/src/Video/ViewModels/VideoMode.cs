/*
 * Wraps a chosen VideoDisplayMode as a bindable object and derives layout figures from it: whether
 * views are ordered, how many cameras switch and are visible, and how many snapshots can be shown.
 * The derived values are computed on each read from VideoLiveMode and are not stored, so the
 * VideoLiveMode setter raises a change notification for each of them and for itself. Two
 * independent flags, IsActiveCameraArea and IsScanMode, are stored separately and notify only for
 * themselves.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Tallavel.Access.Commons.Video.ViewModels
{
    public class VideoMode : INotifyPropertyChanged
    {
        VideoDisplayMode mode;
        bool isActiveCameraArea;
        bool isScanMode;

        /// <summary>
        /// Assigning through the property rather than the field means a mode equal to the field's
        /// default raises no notifications, while any other mode does.
        /// </summary>
        public VideoMode(VideoDisplayMode mode)
        {
            VideoLiveMode = mode;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public VideoDisplayMode VideoLiveMode
        {
            get
            {
                return mode;
            }
            set
            {
                // Setting the same mode again does nothing. On a change, each derived property is
                // announced by its string name, which must match the property names below exactly
                // because the compiler does not check them.
                if (mode != value)
                {
                    mode = value;
                    OnPropertyChanged("IsOrdered");
                    OnPropertyChanged("SwitchingCameraCount");
                    OnPropertyChanged("VisibleCameraCount");
                    OnPropertyChanged("MaxSnapshotDisplay");
                    OnPropertyChanged("VideoLiveMode");
                }
            }
        }

        /// <summary>
        /// Only FourVideoMode yields false; every other value, including values not listed, yields
        /// true.
        /// </summary>
        public bool IsOrdered
        {
            get
            {
                switch (VideoLiveMode)
                {
                    case VideoDisplayMode.None:
                        {
                            return true;
                        }
                    case VideoDisplayMode.SingleVideoMode:
                        {
                            return true;
                        }
                    case VideoDisplayMode.VerticalTwoVideoMode:
                        {
                            return true;
                        }
                    case VideoDisplayMode.HorizontalTwoVideoMode:
                        {
                            return true;
                        }
                    case VideoDisplayMode.FourVideoMode:
                        {
                            return false;
                        }
                    default:
                        {
                            return true;
                        }
                }
            }
        }

        /// <summary>
        /// For example, FourVideoMode gives 2, and the single and both two-video modes give 1; None
        /// and unlisted values give 0.
        /// </summary>
        public int SwitchingCameraCount
        {
            get
            {
                switch (VideoLiveMode)
                {
                    case VideoDisplayMode.None:
                        {
                            return 0;
                        }
                    case VideoDisplayMode.SingleVideoMode:
                        {
                            return 1;
                        }
                    case VideoDisplayMode.HorizontalTwoVideoMode:
                        {
                            return 1;
                        }
                    case VideoDisplayMode.VerticalTwoVideoMode:
                        {
                            return 1;
                        }
                    case VideoDisplayMode.FourVideoMode:
                        {
                            return 2;
                        }
                    default:
                        {
                            return 0;
                        }
                }
            }
        }

        /// <summary>
        /// Gives the tile count of each layout: FourVideoMode 4, either two-video mode 2,
        /// SingleVideoMode 1, and None or unlisted values 0.
        /// </summary>
        public int VisibleCameraCount
        {
            get
            {
                switch (VideoLiveMode)
                {
                    case VideoDisplayMode.None:
                        {
                            return 0;
                        }
                    case VideoDisplayMode.SingleVideoMode:
                        {
                            return 1;
                        }
                    case VideoDisplayMode.HorizontalTwoVideoMode:
                        {
                            return 2;
                        }
                    case VideoDisplayMode.VerticalTwoVideoMode:
                        {
                            return 2;
                        }
                    case VideoDisplayMode.FourVideoMode:
                        {
                            return 4;
                        }
                    default:
                        {
                            return 0;
                        }
                }
            }
        }

        public bool IsActiveCameraArea
        {
            get
            {
                return isActiveCameraArea;
            }
            set
            {
                if (isActiveCameraArea != value)
                {
                    isActiveCameraArea = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// SingleVideoMode allows 11 snapshots; every other mode, including None and FourVideoMode,
        /// allows 4.
        /// </summary>
        public int MaxSnapshotDisplay => VideoLiveMode == VideoDisplayMode.SingleVideoMode ? 11 : 4;

        public bool IsScanMode
        {
            get
            {
                return isScanMode;
            }
            set
            {
                if (isScanMode != value)
                {
                    isScanMode = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// With no argument, CallerMemberName supplies the calling property's name, so the
        /// IsActiveCameraArea and IsScanMode setters report themselves. The null-conditional invoke
        /// does nothing when no handler is attached.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
