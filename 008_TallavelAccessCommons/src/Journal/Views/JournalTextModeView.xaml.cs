/*
 * Code-behind for the journal text mode view. It holds no logic of its own: the constructor calls
 * InitializeComponent to build the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.BusinessLogic.JournalHandling;
using Tallavel.Access.Commons.Journal.Views;
using Tallavel.Access.ControlLibrary.Converters;

namespace Tallavel.Access.Commons.Journal.Views
{
    /// <summary>
    /// Interaction logic for JournalTextModeView.xaml
    /// </summary>
    public partial class JournalTextModeView : UserControl
    {
        #region Constructor
        public JournalTextModeView()
        {
            InitializeComponent();
        }
        #endregion
    }
}
