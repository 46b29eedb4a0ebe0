using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Workbench
{
  /// <summary>
  /// Interaction logic for ClientContentPageView.xaml
  /// </summary>
  public partial class ClientContentPageView : UserControl
  {
    #region C'Tor
    /// <summary>
    /// C'Tor ClientContentPageView
    /// </summary>
    public ClientContentPageView()
    {
      // Named controls such as MainMenu and AlarmBar are null until this returns.
      InitializeComponent();
    }
    #endregion
  }
}
