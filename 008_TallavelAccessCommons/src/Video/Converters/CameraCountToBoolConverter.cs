/*
 * Converts between a VideoMode and a bool for a control bound to one display mode, which the
 * converter parameter names. Convert yields true when the mode's VideoLiveMode equals the parsed
 * parameter. ConvertBack turns true into a new VideoMode carrying that mode, and turns anything
 * else into null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Tallavel.Access.Commons.Video.ViewModels;

namespace Tallavel.Access.Commons.Video.Converters
{
    public class CameraCountToBoolConverter : IValueConverter
    {
        #region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            VideoDisplayMode videoMode = VideoDisplayMode.None;
            if (null == value)
            {
                return null;
            }

            var viewMode = (VideoMode) value;

            if (null != parameter)
            {
                // Enum.Parse throws if the parameter string names no VideoDisplayMode member.
                videoMode = (VideoDisplayMode) Enum.Parse(typeof (VideoDisplayMode), (string) parameter);
            }
            // With no parameter, the comparison is made against VideoDisplayMode.None.
            return videoMode == viewMode.VideoLiveMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isSelected = (bool) value;
            var videoMode = VideoDisplayMode.None;
            var result = new VideoMode(videoMode);

            if (isSelected && (null != parameter))
            {
                videoMode = (VideoDisplayMode) Enum.Parse(typeof (VideoDisplayMode), (string) parameter);
                result.VideoLiveMode = videoMode;
                return result;
            }
            return null;
        }

        #endregion
    }
}
