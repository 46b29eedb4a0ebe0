using System;

using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.Views.Video
{
    /// <summary>
    ///     View for a camera-station to scan
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public class CameraScanPageWorkItemView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        internal System.Windows.Controls.Grid ControlGrid;
        internal System.Windows.Controls.Border Menu;
        internal System.Windows.Controls.Grid ButtonGrid;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuButton ButtonScreenShot;
        internal System.Windows.Controls.Grid ViewModeControlsGrid;
        internal System.Windows.Controls.Border VideoMode;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton ButtonSingleVideo;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton ButtonDualVideo;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton ButtonQuadVideo;
        internal System.Windows.Controls.Grid LabelGrid;

        /// <summary>
        ///     Defines the AllVisibleCameraLabel as object
        ///     The AllVisibleCameraLabel is a Label that shows additional information
        /// </summary>
        internal System.Windows.Controls.Label AllVisibleCameraLabel;

        /// <summary>
        ///     Defines the FirstVisibleCameraLabel as object
        ///     The FirstVisibleCameraLabel is a Label that shows the device-id of the first visible
        ///     CameraScanListingViewModel
        /// </summary>
        internal System.Windows.Controls.Label FirstVisibleCameraLabel;

        /// <summary>
        ///     Defines the LastVisibleCameraLabel as object
        ///     The LastVisibleCameraLabel is a Label that shows the device-id of the last visible CameraScanListingViewModel
        /// </summary>
        internal System.Windows.Controls.Label LastVisibleCameraLabel;

        internal System.Windows.Controls.Grid NavigationButtonGrid;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton LeftButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton RightButton;
        internal System.Windows.Controls.ContentControl CameraScanListing;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelValueSlider ScanModeProgress;
        internal System.Windows.Controls.Primitives.ToggleButton ButtonControlScan;


        /// <summary>
        ///     bool-value defining if the content was already loaded at least one time
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        ///     Constructor
        ///     Initializes the component
        /// </summary>
        public CameraScanPageWorkItemView()
        {
            InitializeComponent();
            DataContextChanged += CameraScanPageWorkItemView_DataContextChanged;
        }

        /// <summary>
        ///     The view model shows the scanned camera in the display of CameraScanListing
        /// </summary>
        private void CameraScanPageWorkItemView_DataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is Tallavel.Access.Concierge.ViewModels.Video.CameraScanPageWorkItemViewModel viewModel)
            {
                viewModel.ScanVideoDisplay = CameraScanListing.Content as Tallavel.Access.VideoReceiverModule.Controls.VideoDisplayControl;
            }
        }

        /// <summary>
        ///     Connects the specified connection identifier.
        /// </summary>
        /// <param name="connectionId">The connection identifier.</param>
        /// <param name="target">The target of connection.</param>
        [System.Diagnostics.DebuggerNonUserCode]
        [System.CodeDom.Compiler.GeneratedCode("PresentationBuildTasks", "6.0.8.0")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    this.ControlGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.Menu = ((System.Windows.Controls.Border)(target));
                    return;
                case 3:
                    this.ButtonGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this.ButtonScreenShot = ((Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuButton)(target));
                    return;
                case 5:
                    this.ViewModeControlsGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 6:
                    this.VideoMode = ((System.Windows.Controls.Border)(target));
                    return;
                case 7:
                    this.ButtonSingleVideo = ((Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton)(target));
                    return;
                case 8:
                    this.ButtonDualVideo = ((Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton)(target));
                    return;
                case 9:
                    this.ButtonQuadVideo = ((Tallavel.Access.ControlLibrary.Controls.TallavelVideoMenuRadioButton)(target));
                    return;
                case 10:
                    this.LabelGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 11:
                    this.FirstVisibleCameraLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 12:
                    this.LastVisibleCameraLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 13:
                    this.AllVisibleCameraLabel = ((System.Windows.Controls.Label)(target));
                    return;
                case 14:
                    this.NavigationButtonGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 15:
                    this.LeftButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    return;
                case 16:
                    this.RightButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelRoundedButton)(target));
                    return;
                case 17:
                    this.CameraScanListing = ((System.Windows.Controls.ContentControl)(target));
                    return;
                case 18:
                    this.ScanModeProgress = ((Tallavel.Access.ControlLibrary.Controls.TallavelValueSlider)(target));
                    return;
                case 19:
                    this.ButtonControlScan = ((System.Windows.Controls.Primitives.ToggleButton)(target));
                    return;
            }
            this._contentLoaded = true;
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
            var resourceLocater = new System.Uri("/Tallavel.Access.Concierge;component/views/video/camerascanpageworkitemview.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
    }
}
