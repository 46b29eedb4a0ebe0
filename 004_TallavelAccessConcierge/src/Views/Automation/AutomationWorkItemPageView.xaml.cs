/*
 * Backs a list of automation items with two combined filters: a free-text search and a set of
 * category toggle buttons. The search-box handler and the toggle handler both first call
 * VerifyFilteredView, which attaches FilterStatePointAnalyzer once to the view from the
 * StatePointListDataView resource. Each handler then stores its criterion and refreshes that view.
 * Because textFilter_ and filter_ are read on every refresh, an item must pass both to stay
 * visible. Double-click and context-menu events forward the list's selected item to commands on
 * the view model taken from DataContext.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tallavel.Access.ClientShared.ViewModels.Automation;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler.AutomationHandler;

namespace Tallavel.Access.Concierge.Views.Automation
{
    /// <summary>
    /// Interaction logic for AutomationWorkItemPageView.xaml
    /// </summary>
    public partial class AutomationWorkItemPageView : UserControl
    {
        /// <summary>
        /// Category chosen by the last checked toggle button; until one is checked it holds the
        /// enum's default value.
        /// </summary>
        ColumnFilter filter_;
        private string textFilter_ = string.Empty;
        /// <summary>
        /// Stays null until VerifyFilteredView finds the view; while it is null, every Refresh call
        /// here is skipped.
        /// </summary>
        private ICollectionView filteredView_ = null;

        public AutomationWorkItemPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when DataContext is not this view model type, which the null-conditional calls
        /// below tolerate.
        /// </summary>
        private AutomationWorkItemPageViewModel ViewModel => DataContext as AutomationWorkItemPageViewModel;

        private void AutomationObjectsList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selected item is passed to the command as is, so it can be null when nothing is
            // selected.
            ViewModel?.RowDoubleClickCommand?.Execute(AutomationObjectsList.SelectedItem);
        }

        private void AutomationObjectsList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ViewModel?.ContextActionsOpeningCommand?.Execute(AutomationObjectsList.SelectedItem);
        }

        public string TextFilter
        {
            get { return textFilter_; }
            set
            {
                textFilter_ = value;
                // Storing new text re-runs the filter over every item in the view at once.
                filteredView_?.Refresh();
            }
        }

        private void SwitchSearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            // The filter is hooked up before the text is stored, so the first keystroke already
            // filters the list.
            VerifyFilteredView();
            TextFilter = textBox.Text;
        }

        private void FilterButton_Checked(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();
                        
            // Buttons are matched against the named controls; a sender matching none of them
            // leaves filter_ unchanged but still refreshes.
            if (sender.Equals(this.AllFilterButton))
            {                
                filter_ = ColumnFilter.All;
            }
            else if (sender.Equals(this.FavoriteFilterButton))
            {
                filter_ = ColumnFilter.Favorites;
            }
            else if (sender.Equals(this.DoorLightFilterButton))
            {
                filter_ = ColumnFilter.DoorLight;
            }
            else if (sender.Equals(this.DoorOpenerFilterButton))
            {
                filter_ = ColumnFilter.DoorOpener;
            }
            else if (sender.Equals(this.SwitchContactFilterButton))
            {
                filter_ = ColumnFilter.Automation;
            }
            filteredView_?.Refresh();
        }

        private bool FilterStatePointAnalyzer(object item)
        {
            AutomationViewModel model = item as AutomationViewModel;
            if (model == null)
                return false;

            // Category checks run first and reject mismatches; All matches none of them, so only
            // the text test applies. Example: with DoorLight selected, a Switch item is dropped,
            // while a DoorLight item named Entrance Light passes when the search text is light.
            if (filter_.Equals(ColumnFilter.Automation))
            {                
                if (!model.AutomationType.Equals(AutomationType.Contact) &&
                    !model.AutomationType.Equals(AutomationType.Switch))
                    return false;
            }
            
            if (filter_.Equals(ColumnFilter.DoorLight))
            {
                if (!model.AutomationType.Equals(AutomationType.DoorLight))
                {
                    return false;
                }
            }

            if (filter_.Equals(ColumnFilter.DoorOpener))
            {
                if (!model.AutomationType.Equals(AutomationType.DoorOpener))
                {
                    return false;
                }
            }

            if (filter_.Equals(ColumnFilter.Favorites) && !model.IsFavorite)
            {
                return false;
            }

            // Case-insensitive substring match, so typing door keeps an item named Front Door.
            return model.DisplayName.IndexOf(textFilter_, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
                
        /// <summary>
        /// Verification checks for a state point items collection and filters it through the state point analyzer which applies the text as well as toggle filter.
        /// </summary>
        private void VerifyFilteredView()
        {
            // The filter is attached only once; later calls return here.
            if (filteredView_ != null)
                return;

            var viewSource = this.FindResource("StatePointListDataView") as CollectionViewSource;
            // If the resource has no view yet, nothing is stored, and the next handler call tries
            // again.
            if (viewSource?.View == null)
                return;

            filteredView_ = viewSource.View;
            filteredView_.Filter = FilterStatePointAnalyzer;
        }
    }
}
