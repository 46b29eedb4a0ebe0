/*
 * Code-behind for the work item menu control. It only loads the XAML-defined content and adds no
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for ConciergeWorkItemMenuView.xaml
    /// </summary>
    public partial class ConciergeWorkItemMenuView : UserControl
    {

        #region Constructors

        public ConciergeWorkItemMenuView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
