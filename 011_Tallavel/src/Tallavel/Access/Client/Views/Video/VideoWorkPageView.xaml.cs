/*
 * Code-behind that only loads this work page's XAML layout.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Video
{
  public partial class VideoWorkPageView
  {
    public VideoWorkPageView()
    {
      InitializeComponent();
    }
  }
}
