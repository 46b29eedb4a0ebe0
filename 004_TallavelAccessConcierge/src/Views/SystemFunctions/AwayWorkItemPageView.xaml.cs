using System;
using System.ComponentModel;
using System.Windows;

using Tallavel.Access.ControlLibrary.Controls;
using Tallavel.Access.DomainLogic.Handler;
using Tallavel.Access.DomainLogic.Handler.AwayHandler;
using VCardHandler = Tallavel.Access.DomainLogic.Handler.VCardHandler;

namespace Tallavel.Access.Concierge.Views.SystemFunctions
{
    /// <summary>
    ///     View for the task switches
    /// </summary>
    public class AwayWorkItemPageView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        private DoNotDisturbFilter _filter;
        private ICollectionView _filteredView;

        internal Tallavel.Access.ControlLibrary.Controls.TallavelTextBox SwitchSearchTextBox;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelComboBox SwitchSearchComboBox;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelDataGrid DoNotDisturbListing;
        internal System.Windows.Controls.Grid FilterGrid;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem AllFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem FavoriteFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem InternalFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem ConciergeFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem DoorFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem GroupFilterButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem ActiveFilterButton;

        /// <summary>
        ///     bool-value defines if the content was already loaded at least one time
        /// </summary>
        private bool _contentLoaded;

        private string _textFilter = string.Empty;

        /// <summary>
        ///     Constructor
        /// </summary>
        public AwayWorkItemPageView()
        {
            InitializeComponent();
        }


        /// <summary>
        ///     A double click switches the away state point of the row
        /// </summary>
        private void DoNotDisturbListing_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as Tallavel.Access.ClientShared.ViewModels.SystemFunctions.AwayWorkItemPageViewModel)?.RowDoubleClickCommand?.Execute(DoNotDisturbListing.SelectedItem);
        }

        /// <summary>
        ///     Text that should be search in the list of state points
        /// </summary>
        public string TextFilter
        {
            get
            {
                return _textFilter;
            }
            set
            {
                _textFilter = value;
                _filteredView?.Refresh();
            }
        }

        /// <summary>
        ///     Event when the content of the textbox was changed
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event infos</param>
        private void SwitchSearchTextBox_OnTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (sender is not System.Windows.Controls.TextBox searchTextBox)
            {
                return;
            }

            VerifyFilteredView();
            TextFilter = searchTextBox.Text;
        }

        /// <summary>
        ///     Filter state-points that the user can check
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">Event infos</param>
        private void FilterDoNotDisturbViewModels(object sender, RoutedEventArgs e)
        {
            VerifyFilteredView();

            if (sender.Equals(FavoriteFilterButton))
            {
                _filter = DoNotDisturbFilter.Favorites;
            }

            else if (sender.Equals(InternalFilterButton))
            {
                _filter = DoNotDisturbFilter.Internal;
            }

            else if (sender.Equals(ConciergeFilterButton))
            {
                _filter = DoNotDisturbFilter.Concierge;
            }

            else if (sender.Equals(DoorFilterButton))
            {
                _filter = DoNotDisturbFilter.Doors;
            }

            else if (sender.Equals(GroupFilterButton))
            {
                _filter = DoNotDisturbFilter.Groups;
            }

            else if (sender.Equals(ActiveFilterButton))
            {
                _filter = DoNotDisturbFilter.Active;
            }

            else
            {
                _filter = DoNotDisturbFilter.All;
            }

            _filteredView?.Refresh();
        }

        /// <summary>
        ///     Prepares the filtering
        /// </summary>
        private void VerifyFilteredView()
        {
            if (_filteredView != null)
            {
                return;
            }

            if (FindResource("StatePointListDataView") is not System.Windows.Data.CollectionViewSource viewSource)
            {
                return;
            }

            if (viewSource.View == null)
            {
                return;
            }

            _filteredView = viewSource.View;
            _filteredView.Filter = FilterStatePoints;
        }

        /// <summary>
        ///     Filter the data inside the underling collection
        /// </summary>
        /// <param name="item"></param>
        /// <returns>If false it won`t be shown</returns>
        /// <example>Configure this method`s care in the method VerifyFilteredView <see cref="AwayWorkItemPageView.VerifyFilteredView" /></example>
        private bool FilterStatePoints(object item)
        {
            if (item is not AwayViewModel stateRow)
            {
                return false;
            }

            if (_filter == DoNotDisturbFilter.Active)
            {
                if (!stateRow.Value)
                {
                    return false;
                }
            }
            else if (_filter == DoNotDisturbFilter.Favorites)
            {
                if (!stateRow.IsFavorite)
                {
                    return false;
                }
            }
            else if (_filter == DoNotDisturbFilter.Concierge)
            {
                if (stateRow.EntityType != VCardHandler.VCardViewModelType.Concierge)
                {
                    return false;
                }
            }
            else if (_filter == DoNotDisturbFilter.Internal)
            {
                if (stateRow.EntityType != VCardHandler.VCardViewModelType.Client)
                {
                    return false;
                }
            }
            else if (_filter == DoNotDisturbFilter.Doors)
            {
                if (stateRow.EntityType != VCardHandler.VCardViewModelType.Door)
                {
                    return false;
                }
            }
            else if (_filter == DoNotDisturbFilter.Groups)
            {
                if (stateRow.EntityType != VCardHandler.VCardViewModelType.ExternalGroup)
                {
                    return false;
                }
            }

            return stateRow.DisplayName.IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        ///     Initializes the component.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "6.0.8.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            var resourceLocater = new System.Uri("/Tallavel.Access.Concierge;component/views/systemfunctions/awayworkitempageview.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        ///     Connects the specified connection identifier.
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <param name="target">The target of the connection.</param>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "6.0.8.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.SwitchSearchTextBox = ((Tallavel.Access.ControlLibrary.Controls.TallavelTextBox)(target));
                    this.SwitchSearchTextBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.SwitchSearchTextBox_OnTextChanged);
                    return;
                case 2:
                    this.SwitchSearchComboBox = ((Tallavel.Access.ControlLibrary.Controls.TallavelComboBox)(target));
                    return;
                case 3:
                    this.DoNotDisturbListing = ((Tallavel.Access.ControlLibrary.Controls.TallavelDataGrid)(target));
                    this.DoNotDisturbListing.MouseDoubleClick += DoNotDisturbListing_OnMouseDoubleClick;
                    return;
                case 4:
                    this.FilterGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 5:
                    this.AllFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.AllFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 6:
                    this.FavoriteFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.FavoriteFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 7:
                    this.InternalFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.InternalFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 8:
                    this.ConciergeFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.ConciergeFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 9:
                    this.DoorFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.DoorFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 10:
                    this.GroupFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.GroupFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
                case 11:
                    this.ActiveFilterButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    this.ActiveFilterButton.Checked += new System.Windows.RoutedEventHandler(this.FilterDoNotDisturbViewModels);
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
