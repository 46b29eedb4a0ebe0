/*
 * Filters the do-not-disturb list of this control by a category chosen with filter buttons and by
 * a case-insensitive name search. VerifyFilteredView takes the StatePointListDataView resource's
 * view once and sets FilterStatePoints as its predicate. Both the text box and the buttons then
 * refresh that view. The predicate reads the shared textFilter and filter fields, and an item must
 * pass its category test and contain the search text. Opening the context menu passes the selected
 * row to the data context's command.
 */
using Tallavel.Access.BusinessLogic.ContactHandling;
using Tallavel.Access.BusinessLogic.DoNotDisturbHandling;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;

namespace ValteTo.SystemFunctions.Views
{
    public partial class SystemFunctionsDoNotDisturbView : UserControl
    {
        private string textFilter = string.Empty;
        private ICollectionView filteredView;
        private DoNotDisturbFilter filter;

        public SystemFunctionsDoNotDisturbView()
        {
            InitializeComponent();
        }

        public string TextFilter
        {
            get { return this.textFilter; }
            set
            {
                this.textFilter = value;
                this.filteredView?.Refresh();
            }
        }

        private void TextBoxBase_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null)
            {
                return;
            }

            // Attaching the filter first means the first typed character already narrows the list.
            this.VerifyFilteredView();
            this.TextFilter = textBox.Text;
        }

        /// <summary>
        /// The menu is built for the point it is opened on; a right click selects that row first.
        /// </summary>
        private void DoNotDisturbListing_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // With no selected row the command is not executed.
            if (this.DoNotDisturbListing.SelectedItem != null)
            {
                (this.DataContext as Tallavel.Access.Commons.SystemFunctions.ViewModels.SystemFunctionsDoNotDisturbViewModel)?.ContextActionsOpeningCommand.Execute(this.DoNotDisturbListing.SelectedItem);
            }
        }

        private void FilterDoNotDisturbViewModels(object sender, RoutedEventArgs e)
        {
            this.VerifyFilteredView();

            if (sender.Equals(this.FavoriteFilterButton))
            {
                this.filter = DoNotDisturbFilter.Favorites;
            }
            else if (sender.Equals(this.InternalFilterButton))
            {
                this.filter = DoNotDisturbFilter.Internal;
            }
            else if (sender.Equals(this.GroupFilterButton))
            {
                this.filter = DoNotDisturbFilter.Groups;
            }
            else if (sender.Equals(this.ActiveFilterButton))
            {
                this.filter = DoNotDisturbFilter.Active;
            }
            else
            {
                filter = DoNotDisturbFilter.All;
            }

            this.filteredView?.Refresh();
        }

        private void VerifyFilteredView()
        {
            if (this.filteredView != null)
            {
                return;
            }

            // A missing key makes FindResource throw. A resource of another type or a view not yet
            // created leaves filteredView null, so a later call tries again.
            if (!(this.FindResource("StatePointListDataView") is CollectionViewSource viewSource) || viewSource.View == null)
            {
                return;
            }

            this.filteredView = viewSource.View;
            this.filteredView.Filter = this.FilterStatePoints;
        }

        private bool FilterStatePoints(object item)
        {
            if (!(item is DoNotDisturbViewModel viewModel))
            {
                return false;
            }

            // Active keeps only items whose Value is true.
            if (this.filter == DoNotDisturbFilter.Active && !viewModel.Value)
            {
                return false;
            }

            if (this.filter == DoNotDisturbFilter.Favorites && !viewModel.IsFavorite)
            {
                return false;
            }

            // Each contact category maps to one ContactType: Concierge to Information, Internal to
            // Phone, Doors to Door and Groups to Group.
            if (this.filter == DoNotDisturbFilter.Concierge
                && viewModel.ContactType != ContactType.Information)
            {
                return false;
            }

            if (this.filter == DoNotDisturbFilter.Internal
                && viewModel.ContactType != ContactType.Phone)
            {
                return false;
            }

            if (this.filter == DoNotDisturbFilter.Doors
                && viewModel.ContactType != ContactType.Door)
            {
                return false;
            }

            if (this.filter == DoNotDisturbFilter.Groups
                && viewModel.ContactType != ContactType.Group)
            {
                return false;
            }

            // An empty search string matches every name because IndexOf returns 0 for it, while
            // "grp" against "Sales Group" returns -1 and hides the row.
            return viewModel.DisplayName.IndexOf(this.textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
