/*
 * Code-behind for a user control that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Client.Views.Journal;

public partial class JournalWorkPageView : UserControl
{
    public JournalWorkPageView()
    {
        InitializeComponent();
    }
}
