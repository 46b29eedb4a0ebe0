/*
 * Filters the favorites list by item kind and by a case-insensitive search text. The search box
 * and the filter toggles each store their choice in a field and then refresh a collection view.
 * That view is fetched lazily from the FavoriteListDataView resource, and its Filter predicate
 * reads both fields for every item. The context menu handler hands the selected row to the view
 * model's command.
 */
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoormaticHandling;
using Tallavel.Access.BusinessLogic.StatePointHandling;

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tallavel.Access.Commons.Favorites.Views
{
    /// <summary>
    /// Interaction logic for FavoriteListView.xaml
    /// </summary>
    public partial class FavoriteListView
    {
        /// <summary>
        /// Kind chosen by the last filter toggle; ApplyFilter reads it on each refresh.
        /// </summary>
        private FavoritesFilter favoritesFilter;
        /// <summary>
        /// Null until VerifyFilteredView finds the resource's view; while null, refreshes are
        /// skipped and nothing is filtered.
        /// </summary>
        private ICollectionView filteredView;
        /// <summary>
        /// Starts empty, and an empty string matches every name because IndexOf returns 0 for it.
        /// </summary>
        private string textFilter = string.Empty;

        public FavoriteListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wraps the contact filter option into a string property.
        /// Called on text change of the search text box.
        /// </summary>
        /// <value>The name filter.</value>
        public string TextFilter
        {
            get => textFilter;
            set
            {
                textFilter = value;
                // Re-runs ApplyFilter over all items so the list reflects the new text at once.
                filteredView?.Refresh();
            }
        }

        /// <summary>
        /// Called whenever text in the search box has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // Attach the filter first, so the refresh inside the TextFilter setter reaches the
            // view just obtained.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        /// <summary>
        /// Called whenever one of the filter toggles is managed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterFavorites(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
            // A sender that is none of the toggles keeps the previous filter kind but still
            // refreshes.
            if (sender.Equals(AllFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.None;
            }
            else if (sender.Equals(ContactsFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.Contact;
            }
            else if (sender.Equals(DoormaticFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.Doormatic;
            }
            else if (sender.Equals(AutomationFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.Automation;
            }
            else if (sender.Equals(DoorLightFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.DoorLight;
            }
            else if (sender.Equals(DoorOpenerFilterButton))
            {
                this.favoritesFilter = FavoritesFilter.DoorOpener;
            }

            filteredView?.Refresh();
        }

        /// <summary>
        /// The menu is built for the favorite it is opened on; a right click selects that row first.
        /// </summary>
        private void GridUserFavorites_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (this.DataContext as ViewModels.FavoriteListViewModel)?.ContextActionsOpeningCommand.Execute(this.GridUserFavorites.SelectedItem);
        }

        private void VerifyFilteredView()
        {
            if (filteredView != null)
            {
                return;
            }

            // If the resource has no view yet, the field stays null and the next search or toggle
            // event tries again.
            if (!(this.FindResource("FavoriteListDataView") is CollectionViewSource collectionViewSource) || collectionViewSource.View == null)
            {
                return;
            }

            this.filteredView = collectionViewSource.View;
            // Assigning Filter makes the view evaluate ApplyFilter for each item.
            this.filteredView.Filter = ApplyFilter;
        }

        private bool ApplyFilter(object item)
        {
            if (item == null)
            {
                return false;
            }

            // Each kind check returns the name match only when the kind passes; otherwise control
            // falls through to false, so text alone never brings back an item excluded by kind.
            // Example: with filter Contact and text "ab", a contact named "Label" is kept and a
            // doormatic item is dropped.
            if (item is ContactViewModel contactViewModel)
            {
                if (this.favoritesFilter.Equals(FavoritesFilter.None) ||
                    this.favoritesFilter.Equals(FavoritesFilter.Contact))
                {
                    return contactViewModel.DisplayName.IndexOf(textFilter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
            }

            if (item is DoormaticViewModel doormaticViewModel)
            {
                if (this.favoritesFilter.Equals(FavoritesFilter.None) ||
                    this.favoritesFilter.Equals(FavoritesFilter.Doormatic))
                {
                    return doormaticViewModel.DisplayName.IndexOf(textFilter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
            }

            // Position state points show under DoorOpener, RawValue under DoorLight, and InOut or
            // InOutPushButton under Automation. With None the first branch already returns, so any
            // other state point type appears only under None.
            if (item is StatePointViewModel statePointViewModel)
            {
                if (this.favoritesFilter.Equals(FavoritesFilter.None) ||
                    (this.favoritesFilter.Equals(FavoritesFilter.DoorOpener) &&
                     statePointViewModel.StatePointType.Equals(StatePointType.Position)))
                {
                    return statePointViewModel.DisplayName.IndexOf(textFilter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0;
                }

                if (this.favoritesFilter.Equals(FavoritesFilter.None) ||
                    (this.favoritesFilter.Equals(FavoritesFilter.DoorLight) &&
                     statePointViewModel.StatePointType.Equals(StatePointType.RawValue)))
                {
                    return statePointViewModel.DisplayName.IndexOf(textFilter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0;
                }

                if (
                    this.favoritesFilter.Equals(FavoritesFilter.None) ||
                    (this.favoritesFilter.Equals(FavoritesFilter.Automation) &&
                     (statePointViewModel.StatePointType.Equals(StatePointType.InOut) ||
                      statePointViewModel.StatePointType.Equals(StatePointType.InOutPushButton))))
                {
                    return statePointViewModel.DisplayName.IndexOf(textFilter,
                        StringComparison.InvariantCultureIgnoreCase) >= 0;
                }
            }

            // Reached for items of other classes and for kinds the current filter excludes.
            return false;
        }
    }
}
