/*
 * Code-behind that filters the address book contact list shown through the ContactListDataView
 * resource. The collection view is fetched from that resource on first use and given
 * FilterContactAnalyzer as its filter. The category buttons set filter_ and the search box sets
 * TextFilter, and each change refreshes the view so every item is tested again. A card passes when
 * it is not the user's own card, fits the chosen category and contains the search text in its
 * display name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Concierge.Views.AddressBook
{
    public partial class AddressBookOverViewWorkItemPageView
    {
        /// <summary>
        /// Category picked by the last filter button; a category with no check in
        /// FilterContactAnalyzer lets every card type through.
        /// </summary>
        private ContactListFilter filter_;
        private System.ComponentModel.ICollectionView filteredView_;
        /// <summary>
        /// Starts empty, and an empty search text matches every display name because IndexOf of an
        /// empty string returns 0.
        /// </summary>
        private string textFilter_                    = string.Empty;

        public AddressBookOverViewWorkItemPageView()
        {
            InitializeComponent();
        }

        public string TextFilter
        {
            get => textFilter_;

            set
            {
                textFilter_ = value;
                filteredView_?.Refresh();
            }
        }

        private void FilterContacts(object sender,
                                    RoutedEventArgs routedEventArgs)
        {
            VerifyFilteredView();

            // A sender that is none of the six buttons keeps the current category but still
            // refreshes.
            if (sender.Equals(AllFilterButton))
            {
                filter_ = ContactListFilter.None;
            }
            else if (sender.Equals(InternalFilterButton))
            {
                filter_ = ContactListFilter.Internal;
            }
            else if (sender.Equals(ExternalFilterButton))
            {
                filter_ = ContactListFilter.Extern;
            }
            else if (sender.Equals(ConciergeFilterButton))
            {
                filter_ = ContactListFilter.Concierges;
            }
            else if (sender.Equals(DoorFilterButton))
            {
                filter_ = ContactListFilter.Doors;
            }
            else if (sender.Equals(GroupFilterButton))
            {
                filter_ = ContactListFilter.Group;
            }

            filteredView_?.Refresh();
        }

        private void SearchTextBox_OnTextChanged(object sender,
                                                 TextChangedEventArgs e)
        {
            if (!(sender is TextBox searchTextBox))
            {
                return;
            }

            // The view is fetched first so that the refresh in the TextFilter setter reaches it.
            VerifyFilteredView();

            TextFilter = searchTextBox.Text;
        }

        private bool FilterContactAnalyzer(object item)
        {
            if (!(item is VCardViewModel vCard))
            {
                return false;
            }

            if (vCard.IsUserVCard)
            {
                return false;
            }

            // The internal category lets conference cards through as well as internal ones.
            if (filter_.Equals(ContactListFilter.Internal))
            {
                if (!vCard.EntityType.Equals(VCardViewModelType.Intern) &&
                    !vCard.EntityType.Equals(VCardViewModelType.Conference))
                {
                    return false;
                }
            }

            if (filter_.Equals(ContactListFilter.Extern))
            {
                if (!vCard.EntityType.Equals(VCardViewModelType.Extern))
                {
                    return false;
                }
            }

            if (filter_.Equals(ContactListFilter.Concierges))
            {
                if (!vCard.EntityType.Equals(VCardViewModelType.Concierges))
                {
                    return false;
                }
            }

            if (filter_.Equals(ContactListFilter.Doors))
            {
                if (!vCard.EntityType.Equals(VCardViewModelType.Doors))
                {
                    return false;
                }
            }

            if (filter_.Equals(ContactListFilter.Group))
            {
                if (!vCard.EntityType.Equals(VCardViewModelType.Group))
                {
                    return false;
                }
            }

            // Case-insensitive substring match: the search text "ann" accepts "Joanna".
            return vCard.DisplayName.IndexOf(textFilter_,
                                             StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        private void VerifyFilteredView()
        {
            if (filteredView_ != null)
            {
                return;
            }

            // If the resource has no view yet, nothing is cached and a later call tries again.
            if (!(FindResource("ContactListDataView") is System.Windows.Data.CollectionViewSource source) || source.View == null)
            {
                return;
            }

            filteredView_        = source.View;
            // From here on the view tests each item with FilterContactAnalyzer.
            filteredView_.Filter = FilterContactAnalyzer;
        }

        private void AddressBookOverViewWorkItemPageView_OnLoaded(object sender,
                                                                  RoutedEventArgs e)
        {
            // Fetching and refreshing on load applies the current category and text to the list as
            // it is first shown.
            VerifyFilteredView();
            filteredView_?.Refresh();
        }
    }
}
