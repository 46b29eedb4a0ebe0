using System.Windows.Controls;

namespace Tallavel.Access.Concierge.Contacts.Views
{
    /// <summary>
    /// Interaction logic for ContactsPageView.xaml.
    /// </summary>
    public partial class ContactsPageView : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ContactsPageView" /> class.
        /// </summary>
        public ContactsPageView()
        {
            // The shown mode view follows SelectedContactsModeViewModel through the ContentControl
            // binding.
            InitializeComponent();
         
        }
    }
}
