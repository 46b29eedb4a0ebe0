/*
 * Filters a favorites grid that mixes several item kinds (contacts, door functions, call
 * reroutings, away entries and automation items) by a search text and a category toggle. As on the
 * automation page, the search and toggle handlers call VerifyFilteredView to attach ApplyFilter
 * once to the FavoriteListDataView collection view. They then update textFilter_ or
 * favoritesFilter_ and refresh. ApplyFilter tests the item's runtime type, checks the category
 * against that type, and only then applies the case-insensitive name search. Double-click and
 * context-menu events hand the grid's selected item to commands on the view model.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Communication;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;
using Tallavel.Access.DomainLogic.Handler.VCardHandler;
using Tallavel.Access.DomainLogic.Handler.DoorFunctionHandler;
using Tallavel.Access.DomainLogic.Handler.CallReroutingHandler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;


namespace Tallavel.Access.Concierge.Views.Communication
{
    /// <summary>
    /// Interaktionslogik für FavoritesPageWorkItemView.xaml
    /// </summary>
    public partial class FavoritesPageWorkItemView : UserControl
    {
        /// <summary>
        /// Category from the last clicked toggle; None admits every item kind, and the others
        /// narrow the list to one kind or to one automation subtype.
        /// </summary>
        FavoritesFilter favoritesFilter_;
        private string textFilter_ = string.Empty;
        private ICollectionView filteredView_ = null;

        public FavoritesPageWorkItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is another type, in which case the grid event handlers do nothing.
        /// </summary>
        private FavoritesPageWorkItemViewModel ViewModel => DataContext as FavoritesPageWorkItemViewModel;

        private void GridUserFavorites_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ViewModel?.RowDoubleClickCommand?.Execute(GridUserFavorites.SelectedItem);
        }

        private void GridUserFavorites_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ViewModel?.ContextActionsOpeningCommand?.Execute(GridUserFavorites.SelectedItem);
        }

        public string TextFilter
        {
            get { return textFilter_; }
            set
            {
                textFilter_ = value;
                // Refresh is skipped while no view has been hooked up yet.
                filteredView_?.Refresh();
            }
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            VerifyFilteredView();
            TextFilter = textBox.Text;
        }


        /// <summary>
        /// Shared handler for all category buttons; a sender matching none of them keeps the
        /// previous category but still refreshes.
        /// </summary>
        private void FilterFavorites(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
            
            if (sender.Equals(this.AllFilterButton))
            {                
                favoritesFilter_ = FavoritesFilter.None;
            }
            else if (sender.Equals(this.ContactsFilterButton))
            {
                favoritesFilter_ = FavoritesFilter.VCard;
            }
            else if (sender.Equals(this.DoormaticFilterButton))
            {
                favoritesFilter_ = FavoritesFilter.DoorFunction;
            }
            else if (sender.Equals(this.AutomationFilterButton))
            {
                favoritesFilter_ = FavoritesFilter.Automation;
            }
            else if (sender.Equals(this.DoorLightFilterButton))
            {
                favoritesFilter_ = FavoritesFilter.DoorLight;
            }
            else if (sender.Equals(this.DoorOpenerFilterButton))
            {
                favoritesFilter_ = FavoritesFilter.DoorOpener;
            }

            filteredView_?.Refresh();
        }

        private void VerifyFilteredView()
        {
            if (filteredView_ != null)
                return;

            // Same lookup as on the automation page: the filter is attached once, and a missing
            // view leaves filteredView_ null so the next event retries.
            var viewSource = this.FindResource("FavoriteListDataView") as CollectionViewSource;
            if (viewSource?.View == null)
                return;

            filteredView_ = viewSource.View;
            filteredView_.Filter = ApplyFilter;
        }

        private bool ApplyFilter(object item)
        {
            // Null items are always hidden.
            if (item == null)
                return false;

            // For each item kind, a category mismatch does not return; control falls through the
            // remaining type tests and ends at the final false unless a later test matches.
            if (item is VCardViewModel viewModel)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.VCard))
                    return viewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
            if (item is DoorFunctionViewModel functionViewModel)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.DoorFunction))
                    return functionViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
            if (item is CallReroutingViewModel callReroutingViewModel)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.CallRerouting))
                    return callReroutingViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
            if (item is AwayViewModel awayViewModel)
            {
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.Away))
                    return awayViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }
            if (item is AutomationViewModel automationViewModel)
            {
                // && binds tighter than ||, so None accepts any automation type here, while
                // DoorOpener also needs a matching AutomationType.
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.DoorOpener) &&
                    automationViewModel.AutomationType.Equals(AutomationType.DoorOpener))
                    return automationViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;

                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.DoorLight) &&
                    automationViewModel.AutomationType.Equals(AutomationType.DoorLight))
                    return automationViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;

                // The Automation category covers both Contact and Switch types. Example: with
                // Automation selected, a DoorLight item fails all three checks and is hidden,
                // while a Switch item named Hall Switch passes when the text is hall.
                if (favoritesFilter_.Equals(FavoritesFilter.None) ||
                    favoritesFilter_.Equals(FavoritesFilter.Automation) &&
                    (automationViewModel.AutomationType.Equals(AutomationType.Contact) ||
                    automationViewModel.AutomationType.Equals(AutomationType.Switch)))
                    return automationViewModel.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;

            }
            // Reached by items of an unlisted type or by items whose kind does not match the
            // current toggle.
            return false;
        }
    }
}
