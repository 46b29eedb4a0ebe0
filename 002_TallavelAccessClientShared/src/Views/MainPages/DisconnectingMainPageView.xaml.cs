using System.Windows.Controls;

namespace Tallavel.Access.ClientShared.Views.MainPages;

/// <summary>
/// Interaction logic for DisconnectingMainPageView.xaml.
/// </summary>
public partial class DisconnectingMainPageView : UserControl
{
    #region Construction / Destruction

    /// <summary>
    ///     Initializes a new instance of the <see cref="DisconnectingMainPageView" /> class.
    /// </summary>
    public DisconnectingMainPageView()
    {
        // Builds the grid and feedback text block defined in the XAML. The view has no other
        // code-behind.
        InitializeComponent();
    }
    #endregion
}
