using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.Concierge.ViewModels;
using Gu.Localization;
using Ninject.Extensions.Logging;
using Tallavel.Access.ControlLibrary.Windows;
using System.Windows.Threading;
using Tallavel.Access.ClientShared.ViewModels.Journal;
using Tallavel.Access.DomainLogic.Handler.CallDetailRecordHandler;

namespace Tallavel.Access.Concierge.Views.Journal
{
    /// <summary>
    /// Interaction logic for JournalWorkPageView.xaml
    /// </summary>
    public partial class JournalWorkPageView : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JournalWorkPageView"/> class.
        /// </summary>
        public JournalWorkPageView()
        {
            // The call and voice-mail journal buttons are declared in XAML; this file attaches no
            // handlers.
            InitializeComponent();
        }
        #endregion

    }

}
