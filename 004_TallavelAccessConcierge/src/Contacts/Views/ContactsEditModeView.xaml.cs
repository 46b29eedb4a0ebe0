/*
 * Code-behind for the contacts edit mode view; the constructor only loads the XAML-defined layout
 * through InitializeComponent.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Contacts.Views
{
    /// <summary>
    /// Interaction logic for ContactsEditModeView.xaml
    /// </summary>
    public partial class ContactsEditModeView : UserControl
    {
        #region Constructor

        public ContactsEditModeView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
