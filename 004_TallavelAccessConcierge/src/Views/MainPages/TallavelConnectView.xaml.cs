/*
 * Code-behind for a control marked Obsolete, so any code that still references the class gets a
 * warning. The constructor only loads the XAML-defined content, and the class adds no behaviour or
 * state of its own beyond that.
 */
using System;
using Tallavel.Access.Concierge.ViewModels;
using System.Windows;
using System.Windows.Controls;
using Ninject;
using Ninject.Parameters;
using Tallavel.Access.DomainLogic.Controller;
using Tallavel.Access.DomainLogic.Data.Model;
using Tallavel.Access.DomainLogic.Data.Model.Settings;
using Tallavel.Access.DomainLogic.Handler.SessionHandler;
using Tallavel.Access.Modules.VideoReceiver;

namespace Tallavel.Access.Concierge.Views.MainPages
{
    /// <summary>
    /// Interaction logic for TallavelConnectView.xaml
    /// </summary>
    [Obsolete]
    public partial class TallavelConnectView : UserControl
    {
        #region Constructors

        public TallavelConnectView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
