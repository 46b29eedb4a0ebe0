/*
 * Code-behind for the contact overview that filters the list shown through the ContactListDataView
 * resource by contact type and by name text. VerifyFilteredView attaches FilterContactAnalyzer to
 * that view the first time a filter button or the search box is used. Each button click or text
 * change then refreshes the view, so the predicate runs again over every item.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.Commons.Communication.Views;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.Contacts.Views
{
    /// <summary>
    /// Interaction logic for ContactsOverviewModeView.xaml.
    /// </summary>
    public partial class ContactsOverviewModeView : UserControl
    {
        /// <summary>
        /// Not set until a filter button is clicked, so until then it holds the enum's default
        /// value.
        /// </summary>
        private ContactListFilter filter;
        private ICollectionView filteredView;

        /// <summary>
        /// Starts empty, which matches every name.
        /// </summary>
        private string textFilter = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsOverviewModeView" /> class.
        /// </summary>
        public ContactsOverviewModeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the text filter.
        /// </summary>
        /// <value>
        /// The text filter.
        /// </value>
        public string TextFilter
        {
            get => textFilter;
            set
            {
                // Every assignment triggers a refresh, even when the value is unchanged. Before
                // the view is attached, the refresh is skipped.
                textFilter = value;
                filteredView?.Refresh();
            }
        }

        private void FilterContacts(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // A sender that matches none of the buttons keeps the previous filter and only
            // refreshes.
            if (sender.Equals(AllFilterButton))
            {
                filter = ContactListFilter.None;
            }
            else if (sender.Equals(InternalFilterButton))
            {
                filter = ContactListFilter.Internal;
            }
            else if (sender.Equals(ExternalFilterButton))
            {
                filter = ContactListFilter.Extern;
            }
            else if (sender.Equals(ConciergeFilterButton))
            {
                filter = ContactListFilter.Concierges;
            }
            else if (sender.Equals(DoorFilterButton))
            {
                filter = ContactListFilter.Doors;
            }
            else if (sender.Equals(GroupFilterButton))
            {
                filter = ContactListFilter.Group;
            }

            filteredView?.Refresh();
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            VerifyFilteredView();

            TextFilter = textBox.Text;
        }

        private bool FilterContactAnalyzer(object item)
        {
            // Items that are not contacts are hidden.
            if (!(item is ContactViewModel contact))
            {
                return false;
            }

            // Each type filter rejects contacts of other types. ContactListFilter.None matches
            // none of these checks, so every type goes on to the name check.
            if (filter.Equals(ContactListFilter.Internal) &&
                !contact.ContactType.Equals(ContactType.Internal))
            {
                return false;
            }

            if (filter.Equals(ContactListFilter.Extern) &&
                !contact.ContactType.Equals(ContactType.Extern))
            {
                return false;
            }

            if (filter.Equals(ContactListFilter.Concierges) &&
                !contact.ContactType.Equals(ContactType.Concierge))
            {
                return false;
            }

            if (filter.Equals(ContactListFilter.Doors) &&
                !contact.ContactType.Equals(ContactType.Door))
            {
                return false;
            }

            if (filter.Equals(ContactListFilter.Group) &&
                !contact.ContactType.Equals(ContactType.Group))
            {
                return false;
            }

            // Case-insensitive substring match. An empty filter always matches, because IndexOf
            // returns 0 for it. Example: "ann" shows Joanna.
            return contact.DisplayName.IndexOf(textFilter,
                       StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void VerifyFilteredView()
        {
            // The filter is attached only once; later calls return at once.
            if (filteredView != null)
            {
                return;
            }

            // If the resource or its view is not available yet, nothing is cached and the next
            // call tries again.
            if (!(FindResource("ContactListDataView") is CollectionViewSource viewSource ) || viewSource.View == null)
            {
                return;
            }

            filteredView = viewSource.View;
            filteredView.Filter = FilterContactAnalyzer;
        }

        private void SelectAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            GridContactList.SelectAll();
        }
    }
}
