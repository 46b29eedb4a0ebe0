using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Tallavel.Access.ClientShared.ViewModels.ActiveCallArea;

namespace Tallavel.Access.Concierge.Views.ActiveCallArea
{
    public partial class ActiveCallAreaView
    {
        public ActiveCallAreaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subscribes only on the first assignment, from null to a value. Weak handlers keep the
        /// view model from holding this view alive.
        /// </summary>
        private void ConciergeActiveCallAreaUserControl_OnDataContextChanged(object                    sender,
                                                                             DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null || e.NewValue == null)
                return;

            if (!(DataContext is ActiveCallAreaViewModel viewModel))
                return;

            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.AddHandler(viewModel, nameof(ActiveCallAreaViewModel.CallListChanged), ViewModelCallListChanged);
            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.AddHandler(viewModel, nameof(ActiveCallAreaViewModel.ViewModelClosing), ViewModelClosing);
        }

        /// <summary>
        /// Focus is queued at Render priority. It therefore runs after pending higher-priority
        /// dispatcher work, such as data binding of the changed list.
        /// </summary>
        private void ViewModelCallListChanged(object     sender,
                                              EventArgs eventArgs)
        {
            Application.Current.Dispatcher.BeginInvoke(
                      (Action)delegate
                              {
                                  ConciergeActiveCallAreaUserControl.Focus();
                              },
                      DispatcherPriority.Render);
        }

        /// <summary>
        /// Detaches both handlers when the view model closes. It uses the view model that is the
        /// DataContext at that moment.
        /// </summary>
        private void ViewModelClosing(object     sender,
                                      EventArgs eventArgs)
        {
            if (!(DataContext is ActiveCallAreaViewModel viewModel))
            {
                return;
            }

            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.RemoveHandler(viewModel,
                                                                               nameof(ActiveCallAreaViewModel.CallListChanged), ViewModelCallListChanged);

            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.RemoveHandler(viewModel,
                                                                               nameof(ActiveCallAreaViewModel.ViewModelClosing), ViewModelClosing);
        }
    }
}
