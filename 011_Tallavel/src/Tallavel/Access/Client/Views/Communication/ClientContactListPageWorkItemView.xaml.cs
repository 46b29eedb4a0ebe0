/*
 * Filters the contact list by contact kind and by a search over display names, and hands a
 * double-clicked contact to the page view model's command. A single predicate is attached once to
 * the view of the "ContactListDataView" collection source. The Loaded handler, the filter buttons
 * and the search box each make sure the predicate is attached and then refresh the view. Every
 * refresh checks each item against the kind choice and search text held in fields. Once the
 * predicate is attached, the user's own vCard is hidden whatever filter is chosen.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Client.Views.Communication
{
    /// <summary>
    /// Interaction logic for ClientContactListPageWorkItemView.xaml
    /// </summary>
    public partial class ClientContactListPageWorkItemView : UserControl
    {
        /// <summary>
        /// Kind chosen by the last recognised filter button. ContactListFilter.None matches no kind
        /// rule, so only the name search applies.
        /// </summary>
        private ContactListFilter filter_;
        private ICollectionView filteredView_;
        private string textFilter_ = string.Empty;

        public string TextFilter
        {
            get => textFilter_;
            set
            {
                // Assigned before refreshing, because the refresh re-runs FilterContactAnalyzer,
                // which reads TextFilter.
                textFilter_ = value;
                filteredView_?.Refresh();
            }
        }

        public ClientContactListPageWorkItemView()
        {
            InitializeComponent();
        }

        #region UI methods

        /// <summary>
        /// Find a ContactFilter,return a filterview and into the filterview to <see cref="FilterContactAnalyzer(object)"/>
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterContacts(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            // Buttons are compared by reference; a sender that matches none of them keeps the
            // previous kind.
            if (sender.Equals(AllFilterButton))
                filter_ = ContactListFilter.None;
            else if (sender.Equals(InternalFilterButton))
                filter_ = ContactListFilter.Internal;
            else if (sender.Equals(ExternalFilterButton))
                filter_ = ContactListFilter.Extern;
            else if (sender.Equals(ConciergeFilterButton))
                filter_ = ContactListFilter.Concierges;
            else if (sender.Equals(DoorFilterButton))
                filter_ = ContactListFilter.Doors;
            else if (sender.Equals(GroupFilterButton))
                filter_ = ContactListFilter.Group;

            filteredView_?.Refresh();
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var  textBox = sender as TextBox;
            if (null == textBox)
                return;

            // Runs first so the refresh triggered by the setter applies the predicate instead of
            // leaving the view unfiltered.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        /// <summary>
        /// Analyze items, getting type to filtering,searches the Textfilter in the VCardViewModel.Diplayname
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FilterContactAnalyzer(object item)
        {
            // Hides anything that is not a vCard and also the user's own card. It then applies at
            // most one kind rule, since filter_ holds one value, and finally the name search.
            // Example: with Internal chosen, a card of type Other still passes, while an Extern
            // card is rejected before its name is examined.
            VCardViewModel vcard = item as VCardViewModel;


            if (null == vcard)
                return false;

            if (vcard.IsUserVCard)
                return false;

            if (filter_.Equals(ContactListFilter.Internal))
            {
                if (!vcard.EntityType.Equals(VCardViewModelType.Intern) &&
                    !vcard.EntityType.Equals(VCardViewModelType.Other))
                    return false;
            }

            if (filter_.Equals(ContactListFilter.Extern))
            {
                if (!vcard.EntityType.Equals(VCardViewModelType.Extern))
                    return false;
            }
            if (filter_.Equals(ContactListFilter.Concierges))
            {
                if (!vcard.EntityType.Equals(VCardViewModelType.Concierge))
                    return false;
            }
            if (filter_.Equals(ContactListFilter.Doors))
            {
                if (!vcard.EntityType.Equals(VCardViewModelType.Door))
                    return false;
            }

            if (filter_.Equals(ContactListFilter.Group))
            {
                if (!vcard.EntityType.Equals(VCardViewModelType.Group))
                    return false;
            }



            // Case-insensitive substring match using invariant culture rules; a search for "door"
            // finds "Front Door".
            return vcard.DisplayName.IndexOf(TextFilter, StringComparison.InvariantCultureIgnoreCase) >= 0; //name containce zu finden

        }

        /// <summary>
        /// Caches the collection view only when both the resource and its View exist. Otherwise the
        /// field stays null, so a later call retries.
        /// </summary>
        private void VerifyFilteredView()
        {
            if (filteredView_ != null)
                return;

            if (FindResource("ContactListDataView") is not CollectionViewSource listSource || listSource.View is null)
                return;

            filteredView_ = listSource.View;
            filteredView_.Filter = FilterContactAnalyzer;
        }

        /// <summary>
        /// Attaches the predicate as soon as the control loads, so the own card is hidden and the
        /// current filters apply before any user input.
        /// </summary>
        private void ClientContactListPageWorkItemView_OnLoaded(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
            filteredView_?.Refresh();
        }


        /// <summary>
        /// The DataContext of the innermost element under the pointer comes from its row. Nothing
        /// runs unless the view's DataContext is the contact list page view model with a non-null
        /// command.
        /// </summary>
        private void ContactList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The contact of the clicked row is called; a click outside the rows hands on no contact.
            (DataContext as ContactListPageWorkItemViewModel)?.RowDoubleClickCommand?.Execute((e.OriginalSource as FrameworkElement)?.DataContext);
        }

        #endregion
    }
}
