using System;
using System.Windows;

using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.Views.Video
{
    /// <summary>
    /// Interaction logic for VideoWorkPageView.xaml
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="System.Windows.Markup.IComponentConnector" />
    public class VideoWorkPageView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Defines the BaseGridSettings as object
        /// The BaseGridSettings , Grid for showing settings
        /// </summary>
        internal System.Windows.Controls.Grid BaseGridSettings;


        /// <summary>
        /// Defines the LiveModeButton as object
        /// The LiveModeButton , Button to enable the live mode in ContentControl
        /// </summary>
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem LiveModeButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem ScanModeButton;
        internal Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem SnapshotDisplayButton;

        /// <summary>
        /// bool-value defines if the content was already loaded at least one time
        /// </summary>
        private bool _contentLoaded;

        /// <summary>
        /// Constructor
        /// Initializes the component
        /// </summary>
        public VideoWorkPageView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes the component.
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
            var resourceLocater = new System.Uri("/Tallavel.Access.Concierge;component/views/video/videoworkpageview.xaml", System.UriKind.Relative);

            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Connects the specified connection identifier.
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
                    this.BaseGridSettings = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    this.LiveModeButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    return;
                case 3:
                    this.ScanModeButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    return;
                case 4:
                    this.SnapshotDisplayButton = ((Tallavel.Access.ControlLibrary.Controls.TallavelMenuItem)(target));
                    return;

            }
            this._contentLoaded = true;
        }
    }
}
