/*
 * Code-behind for the video page view; it only builds its markup.
 */
using Tallavel.Access.Utilities;

namespace ValteTo.Video.Views
{
    /// <summary>
    /// Interaktionslogik für VideoPageView.xaml
    /// </summary>
    public partial class VideoPageView
    {
        public VideoPageView()
        {
            InitializeComponent();
        }
    }
}
