using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.DirectDial;

/// <summary>
/// Interaction logic for DirectDialView.xaml
/// </summary>
// ReSharper disable once RedundantExtendsListEntry
public partial class DirectDialView : UserControl
{
    /// <summary>
    /// Only loads the XAML; no input handlers are attached here.
    /// </summary>
    public DirectDialView()
    {
        InitializeComponent();
    }
}
