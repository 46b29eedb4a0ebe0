using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.Communication;

/// <summary>
/// Interaction logic for ConciergeCommunicationWorkPageView.xaml
/// </summary>
// ReSharper disable once RedundantExtendsListEntry
public partial class ConciergeCommunicationWorkPageView : UserControl
{
    /// <summary>
    /// Only loads the XAML. The Caliburn.Micro View.Model bindings fill its content areas.
    /// </summary>
    public ConciergeCommunicationWorkPageView()
    {
        InitializeComponent();
    }
}
