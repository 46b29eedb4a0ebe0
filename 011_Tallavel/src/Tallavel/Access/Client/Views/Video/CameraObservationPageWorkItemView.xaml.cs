using System.Windows.Controls;
using Ninject;
using Tallavel.Access.Client.ViewModels.Video;

namespace Tallavel.Access.Client.Views.Video
{
  public partial class CameraObservationPageWorkItemView
  {
    /// <summary>
    /// Only loads the XAML layout; there is no logic in code-behind.
    /// </summary>
    public CameraObservationPageWorkItemView()
    {
      InitializeComponent();
    }
  }
}
