using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

using Tallavel.Access.ClientShared.ViewModels.Video;
using Tallavel.Access.DomainLogic.Handler.ImageMemoryHandler;

namespace Tallavel.Access.Concierge.Views.Video
{
    /// <summary>
    ///     View for a static image memory
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public class ImageMemoryPageWorkItemView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        ///     Defines the ButtonSaveImageAs as object
        ///     The ButtonSaveImageAs stores the currently selected image as a file
        /// </summary>
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton ButtonSaveImageAs;

        /// <summary>
        ///     Defines the ButtonDeleteImages as object
        ///     The ButtonDeleteImages , Button for delete all selected images in memory
        /// </summary>
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton ButtonDeleteImages;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton ButtonReloadImage;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton ButtonSelectAllImages;

        /// <summary>
        ///     Defines the CaptureList as object
        ///     The CaptureList is a data grid , manages a list for captured images from a client
        /// </summary>
        internal Tallavel.Access.ControlLibrary.Controls.TallavelDataGrid CaptureList;

        private ICollectionView _filteredView;

        /// <summary>
        ///     bool-value define if the content was already loaded at least on time
        /// </summary>
        private bool _contentLoaded;

        private string _textFilter = string.Empty;
        private ImageMemoryViewModelFiler _textSearchColumn;

        /// <summary>
        ///     Constructor
        /// </summary>
        public ImageMemoryPageWorkItemView()
        {
            InitializeComponent();
        }


        /// <summary>
        ///     Text that should be searched in the capture list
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
        ///     Prepares the filtering
        /// </summary>
        /// <example>Call before the first filtering should be started</example>
        private void VerifyFilteredView()
        {
            if (_filteredView != null)
            {
                return;
            }

            if (FindResource("CaptureListDataView") is not System.Windows.Data.CollectionViewSource viewSource)
            {
                return;
            }

            if (viewSource.View == null)
            {
                return;
            }

            _filteredView = viewSource.View;
            _filteredView.Filter = FilterAnalyzer;
        }

        /// <summary>
        ///     Sets the currently selected element of the combobox to set the right filter parameter for the view
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TallavelComboBoxSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (sender is not System.Windows.Controls.ComboBox comboBox)
            {
                return;
            }

            switch (comboBox.SelectedIndex)
            {
                case 1:
                    {
                        _textSearchColumn = ImageMemoryViewModelFiler.DateTime;
                        break;
                    }
                case 2:
                    {
                        _textSearchColumn = ImageMemoryViewModelFiler.DisplayName;
                        break;
                    }

                default:
                    _textSearchColumn = ImageMemoryViewModelFiler.All;
                    break;
            }
        }

        /// <summary>
        ///     Sets the text that should be searched and triggers a refresh of the view
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void TallavelTextBoxTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (sender is not System.Windows.Controls.TextBox searchTextBox)
            {
                return;
            }

            VerifyFilteredView();
            TextFilter = searchTextBox.Text;
        }

        /// <summary>
        ///     If the collection's count is the same like the selected items count inside the datagrid,
        ///     all items get unselected.
        ///     Otherwise the datagrid is selecting all items from the collection
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void SelectAllButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var countOfItems = CaptureList.Items.Count;
            var countOfSelectedItems = CaptureList.SelectedItems.Count;
            if (countOfItems.Equals(countOfSelectedItems))
            {
                CaptureList.UnselectAll();
                return;
            }

            CaptureList.SelectAll();
        }


        /// <summary>
        ///     The datagrid's selected items are the view model's selection list, which delete and
        ///     save act on
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event</param>
        private void CaptureList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (DataContext is ImageMemoryPageWorkItemViewModel viewModel)
            {
                viewModel.SelectedImageMemoryViewModelList = CaptureList.SelectedItems;
            }
        }

        /// <summary>
        ///     Filters the recorded screenshots
        /// </summary>
        /// <param name="item">Item to check agains the filter</param>
        /// <returns>If true it will be shown in the table</returns>
        /// <example>Configure this method`s care in the method VerifyFilteredView <see cref="ImageMemoryPageWorkItemView.VerifyFilteredView" /></example>
        private bool FilterAnalyzer(object item)
        {
            if (item is not ImageMemoryViewModel capture)
            {
                return false;
            }

            if (_textSearchColumn.Equals(ImageMemoryViewModelFiler.All)
                || _textSearchColumn.Equals(ImageMemoryViewModelFiler.DisplayName))
            {
                var nameMatch = string.IsNullOrEmpty(_textFilter) || capture.DisplayName.IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) >= 0;
                if (nameMatch || _textSearchColumn.Equals(ImageMemoryViewModelFiler.DisplayName))
                {
                    return nameMatch;
                }
            }

            return (_textSearchColumn.Equals(ImageMemoryViewModelFiler.All) ||
                   _textSearchColumn.Equals(ImageMemoryViewModelFiler.DateTime))
                   && !(string.Format(CultureInfo.CurrentCulture, "{0}", capture.TimeStamp).IndexOf(_textFilter, StringComparison.InvariantCultureIgnoreCase) < 0);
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
            var resourceLocater = new System.Uri("/Tallavel.Access.Concierge;component/views/video/imagememorypageworkitemview.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        ///     Connects the specified connection identifier.
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <param name="target">The target of connection</param>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "6.0.8.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((Tallavel.Access.ControlLibrary.Controls.TallavelTextBox)(target)).TextChanged += new System.Windows.Controls.TextChangedEventHandler(this.TallavelTextBoxTextChanged);
                    return;
                case 2:
                    ((Tallavel.Access.ControlLibrary.Controls.TallavelComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.TallavelComboBoxSelectionChanged);
                    return;
                case 3:
                    this.ButtonDeleteImages = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    return;
                case 4:
                    this.ButtonSaveImageAs = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    return;
                case 5:
                    this.ButtonReloadImage = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    return;
                case 6:
                    this.ButtonSelectAllImages = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    this.ButtonSelectAllImages.Click += SelectAllButton_Click;
                    return;
                case 7:
                    this.CaptureList = ((Tallavel.Access.ControlLibrary.Controls.TallavelDataGrid)(target));
                    this.CaptureList.SelectionChanged += CaptureList_SelectionChanged;
                    return;
            }
            this._contentLoaded = true;
        }
    }
}
