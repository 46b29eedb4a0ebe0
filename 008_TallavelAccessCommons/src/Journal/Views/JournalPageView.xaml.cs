/*
 * Code-behind for the journal page, which only loads its XAML.
 */
namespace Tallavel.Access.Commons.Journal.Views;

using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

public partial class JournalPageView
{
    public JournalPageView()
    {
        this.InitializeComponent();
    }
}
