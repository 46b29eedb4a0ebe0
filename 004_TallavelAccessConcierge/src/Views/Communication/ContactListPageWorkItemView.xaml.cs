/*
 * Filters a contact list held in the "ContactListDataView" resource by contact type and by a
 * search text. The filter predicate is attached lazily the first time the view exists, from load,
 * a filter button or typing. After that, each change to the type or text triggers a refresh.
 * During a refresh, the predicate reads the current type and text fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Tallavel.Access.DomainLogic.Handler;
using VCardHandler = Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Concierge.Views.Communication;

/// <summary>
/// Interaction logic for ContactListPageWorkItemView.xaml
/// </summary>
// ReSharper disable once RedundantExtendsListEntry
public partial class ContactListPageWorkItemView : UserControl
{
    #region Fields
    /// <summary>
    /// Search text matched against display names. Empty by default, so an empty IndexOf needle lets
    /// every name pass.
    /// </summary>
    private string textFilter_ = string.Empty;
    /// <summary>
    /// Contact type chosen by the last filter button. Only the predicate reads it, during a
    /// refresh.
    /// </summary>
    private ContactListFilter filter_;
    /// <summary>
    /// Stays null until the resource's view exists; each entry point retries attaching it.
    /// </summary>
    private ICollectionView? filteredView_;
    #endregion

    #region Constructors

    public ContactListPageWorkItemView()
    {
        InitializeComponent();
    }

    #endregion

    #region Properties

    public string TextFilter
    {
        get => textFilter_;
        // Before the view is attached, the text is only stored, and it is applied at the first
        // later refresh.
        set
        {
            textFilter_ = value;
            filteredView_?.Refresh();
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Maps the sending button to a type filter. An unrecognised sender keeps the previous filter
    /// but still refreshes.
    /// </summary>
    private void FilterContacts(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();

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

    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox searchTextBox)
        {
            return;
        }

        VerifyFilteredView();
        TextFilter = searchTextBox.Text;
    }


    /// <summary>
    /// Returns true only for a contact card that is not the user's own card, fits the chosen type
    /// and contains the search text.
    /// </summary>
    private bool FilterContactAnalyzer(object item)
    {
        if (item is not VCardHandler.VCardViewModel vCardViewModel)
        {
            return false;
        }
        
        // The user's own card never appears, whichever filter is active.
        if (vCardViewModel.IsUserVCard)
        {
            return false;
        }


        // Each type filter rejects non-matching types in turn. With a filter none of these
        // branches handles, only the text check below applies.
        if (filter_.Equals(ContactListFilter.Internal))
        {
            // Internal covers both User and Admin entries.
            if (!vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.User) && !vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.Admin))
            {
                return false;
            }
        }

        if (filter_.Equals(ContactListFilter.Extern))
        {
            if (!vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.External))
            {
                return false;
            }
        }


        if (filter_.Equals(ContactListFilter.Concierges))
        {
            if (!vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.Concierge))
            {
                return false;
            }
        }

        if (filter_.Equals(ContactListFilter.Doors))
        {
            // The Doors button keeps entries of type Community.
            if (!vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.Community))
            {
                return false;
            }
        }

        if (filter_.Equals(ContactListFilter.Group))
        {
            if (!vCardViewModel.EntityType.Equals(VCardHandler.VCardViewModelType.Group))
            {
                return false;
            }
        }

        // Substring match that ignores case under the invariant culture. For example, "ann"
        // matches "Hanna" at index 1.
        return vCardViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
    }

    /// <summary>
    /// Attaches the filter predicate at most once. The early return keeps later calls from
    /// replacing it.
    /// </summary>
    private void VerifyFilteredView()
    {
        if (filteredView_ is not null)
        {
            return;
        }

        var collectionViewSource = FindResource("ContactListDataView") as CollectionViewSource;

        // If the source has no view yet, nothing is attached and the next call tries again.
        if (collectionViewSource?.View is null)
        {
            return;
        }

        filteredView_ = collectionViewSource.View;
        filteredView_.Filter = FilterContactAnalyzer;
    }

    /// <summary>
    /// Ensures the filter runs on load, so the user's own card is hidden before any button or text
    /// input.
    /// </summary>
    private void ContactListPageWorkItemView_OnLoaded(object sender, RoutedEventArgs e)
    {
        VerifyFilteredView();
        filteredView_?.Refresh();
    }
    #endregion
}
