using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Video
{
  /// <summary>
  /// View of the live video view model (LiveVideoBaseViewModel of 002, found by its name); the code-behind only
  /// loads the XAML.
  /// </summary>
  public partial class LiveVideoBaseView : UserControl
  {
    public LiveVideoBaseView()
    {
      InitializeComponent();
    }
  }
}
