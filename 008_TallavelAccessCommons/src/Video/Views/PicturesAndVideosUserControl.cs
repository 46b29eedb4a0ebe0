/*
 * Base class for a WPF view that lists snapshots in a TallavelDataGrid and lets the user narrow
 * and sort them. A derived control must assign List before InitFiltering or any handler runs,
 * since they all read List.Items or List.ItemsSource. The text box handler stores the typed text
 * and attaches FilterEntries to the grid's default collection view, while the combo box handler
 * picks which column that text is matched against. The sorting handler replaces the grid's
 * built-in sort so that entries stay ordered by time first.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

using Tallavel.Access.BusinessLogic.VideoHandling;
using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.Localization;
using Tallavel.Access.Utilities;

using Grid = System.Windows.Controls.Grid;
using Timer = System.Timers.Timer;
using UserControl = System.Windows.Controls.UserControl;

namespace Tallavel.Access.Commons.Video.Views
{
    public class PicturesAndVideosUserControl : UserControl
    {
        /// <summary>
        /// Only the four listed values let entries through FilterEntries; any other value hides
        /// every entry.
        /// </summary>
        protected PicturesAndVideosPageFilter Filter { get; set; }

        /// <summary>
        /// Gets or sets the TallavelDataGrid
        /// </summary>
        protected TallavelDataGrid List { get; set; }

        /// <summary>
        /// Set by the combo box handler; decides which fields FilterEntries compares with
        /// FilterText.
        /// </summary>
        ColumnTextFilter filterColumn;

        public void InitFiltering()
        {
            List.Items.SortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));
        }

        protected string FilterText { get; set; } = string.Empty;

        protected bool ContainsFilterText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            // Case-insensitive substring test, so FilterText "cam" matches "Front Camera"; null or
            // empty text never matches.
            return text.IndexOf(FilterText, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }


        protected bool FilterEntries(object sender)
        {
            // Acts as the collection view's filter predicate: returning false hides the item, and
            // anything that is not a SnapshotViewModel is hidden.
            var item = sender as SnapshotViewModel;

            if (item == null)
            {
                return false;
            }

            var result = true;

            switch (Filter)
            {
                case PicturesAndVideosPageFilter.All:
                case PicturesAndVideosPageFilter.Internal:
                case PicturesAndVideosPageFilter.Doors:
                case PicturesAndVideosPageFilter.Outdoor:
                    result = true;
                    break;

                default:
                    result = false;
                    break;
            }

            if (!result || string.IsNullOrEmpty(FilterText))
            {
                return result;
            }

            if (filterColumn == ColumnTextFilter.Both)
            {
                // Time is formatted with the invariant short date pattern (month/day/four-digit
                // year), so typing a year can match regardless of the UI culture.
                result = ContainsFilterText(item.Time.ToString("d", CultureInfo.InvariantCulture));

                if (!result)
                {
                    result = ContainsFilterText(item.CameraName);
                }

                if (!result)
                {
                    result = ContainsFilterText(item.CameraName);
                }
            }
            else if (filterColumn == ColumnTextFilter.Date)
            {
                result = ContainsFilterText(item.Time.ToString("d", CultureInfo.InvariantCulture));
            }
            else if (filterColumn == ColumnTextFilter.Location)
            {
                result = ContainsFilterText(item.CameraName);
            }
            else if (filterColumn == ColumnTextFilter.Title)
            {
                result = ContainsFilterText(item.CameraName);
            }

            return result;
        }


        protected void TallavelTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var tallavelTextBox = sender as TextBox;
            // This is the default view WPF shares for this ItemsSource, so its filter affects
            // every control bound to the same source.
            var collView = (ListCollectionView)CollectionViewSource.GetDefaultView(List.ItemsSource);

            if (tallavelTextBox != null && collView != null)
            {
                FilterText = tallavelTextBox.Text;

                // Setting Filter makes the view re-evaluate its items, and removing the predicate
                // when the box is emptied shows all entries again.
                if (string.IsNullOrEmpty(FilterText))
                {
                    collView.Filter -= FilterEntries;
                }
                else
                {
                    collView.Filter += FilterEntries;
                }
            }
        }

        protected void TallavelComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tallavelComboBox = sender as ComboBox;

            if (tallavelComboBox == null)
            {
                return;
            }

            // Combo box entries map by position; any other index, including -1 when nothing is
            // selected, falls back to Both.
            switch (tallavelComboBox.SelectedIndex)
            {
                case 0:
                    filterColumn = ColumnTextFilter.Both;
                    break;
                case 1:
                    filterColumn = ColumnTextFilter.Date;
                    break;
                case 2:
                    filterColumn = ColumnTextFilter.Location;
                    break;
                case 3:
                    filterColumn = ColumnTextFilter.Title;
                    break;
                default:
                    filterColumn = ColumnTextFilter.Both;
                    break;
            }

            // Without filter text no predicate is attached, so the new column takes effect once
            // text is typed.
            if (string.IsNullOrEmpty(FilterText))
            {
                return;
            }

            var collView = (ListCollectionView)CollectionViewSource.GetDefaultView(List.ItemsSource);

            if (collView == null)
            {
                return;
            }

            collView.Filter += FilterEntries;
        }

        protected void ContactListSorting(object sender, DataGridSortingEventArgs e)
        {
            var dataGrid = sender as TallavelDataGrid;

            if (dataGrid == null)
            {
                return;
            }

            if (e == null)
            {
                return;
            }

            // Marking the event handled stops the DataGrid from applying its own sort, so the
            // descriptions built below are the only ones used.
            e.Handled = true;

            // The time must always be the primary descriptor
            var sortDescriptions = dataGrid.Items.SortDescriptions;
            var sortPath = e.Column.SortMemberPath;

            sortDescriptions.Clear();
            // Time is re-added first as the primary key, so the clicked column only orders entries
            // whose Time is equal.
            sortDescriptions.Add(new SortDescription("Time", ListSortDirection.Descending));

            if (!string.IsNullOrEmpty(sortPath))
            {
                var direction = ListSortDirection.Ascending;

                // Toggles the direction on each click: a column with no direction or an ascending
                // one becomes descending, and a descending one becomes ascending, so the first
                // click sorts descending.
                if ((e.Column.SortDirection == null) || (e.Column.SortDirection == ListSortDirection.Ascending))
                {
                    e.Column.SortDirection = ListSortDirection.Descending;
                    direction = ListSortDirection.Descending;
                }
                else
                {
                    e.Column.SortDirection = ListSortDirection.Ascending;
                }

                sortDescriptions.Add(new SortDescription(sortPath, direction));
            }

            dataGrid.Items.Refresh();
        }
    }
}
