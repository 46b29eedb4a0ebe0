using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Tile of the camera observation area: shows the video display given as content in a frame.</summary>
    public class TallavelObservationVideoControl : ContentControl
    {
        static TallavelObservationVideoControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelObservationVideoControl), new FrameworkPropertyMetadata(typeof(TallavelObservationVideoControl)));
        }
    }
}
