/*
 * Code-behind of the active call area. When it first gets an ActiveCallAreaViewModel as data
 * context, it gives that view model its two video display controls and subscribes weakly to the
 * view model's call list change and closing events. Mouse clicks and context menu openings on a
 * call panel go to view model commands, with the panel's Tag as parameter. A call list change
 * moves focus back to the control, and the closing event removes both subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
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

        private void ConciergeActiveCallAreaUserControl_OnDataContextChanged(object                    sender,
                                                                             DependencyPropertyChangedEventArgs e)
        {
            // Acts only when a data context arrives where there was none; a switch between two
            // view models or a reset to null does nothing here.
            if (e.OldValue != null || e.NewValue == null)
                return;

            if (!(DataContext is ActiveCallAreaViewModel viewModel))
                return;

            // The view model shows the calls' video in the displays this view creates.
            viewModel.VideoDisplayControl = SourceVideoDisplay;
            viewModel.TargetVideoDisplayControl = TargetVideoDisplay;

            // Weak subscriptions let the view model raise these events without keeping this view
            // alive.
            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.AddHandler(viewModel, nameof(ActiveCallAreaViewModel.CallListChanged), ViewModelCallListChanged);
            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.AddHandler(viewModel, nameof(ActiveCallAreaViewModel.ViewModelClosing), ViewModelClosing);
        }

        /// <summary>
        /// A click selects the call of the panel (a held call is swapped in), a double click
        /// accepts or ends it.
        /// </summary>
        private void CallPanel_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!(DataContext is ActiveCallAreaViewModel viewModel) || !(sender is FrameworkElement panel))
                return;

            // ClickCount 2 picks the double click command; 1, and also 3 or more, pick selection.
            var command = e.ClickCount == 2 ? viewModel.DoubleClickCommand : viewModel.CallSelectedCommand;
            command.Execute(panel.Tag);
        }

        /// <summary>
        /// The menu lists the actions of the panel's call.
        /// </summary>
        private void CallPanel_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            (DataContext as ActiveCallAreaViewModel)?.ContextActionsOpeningCommand.Execute((sender as FrameworkElement)?.Tag);
        }

        private void ViewModelCallListChanged(object     sender,
                                              EventArgs eventArgs)
        {
            // At Render priority the focus call runs after queued Normal and DataBind work, so
            // pending binding updates from the list change come first.
            Application.Current.Dispatcher.BeginInvoke(
                      (Action)delegate
                              {
                                  ConciergeActiveCallAreaUserControl.Focus();
                              },
                      DispatcherPriority.Render);
        }

        private void ViewModelClosing(object     sender,
                                      EventArgs eventArgs)
        {
            if (!(DataContext is ActiveCallAreaViewModel viewModel))
            {
                return;
            }

            // Both handlers, this one included, are removed from the view model that is currently
            // the DataContext.
            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.RemoveHandler(viewModel,
                                                                               nameof(ActiveCallAreaViewModel.CallListChanged), ViewModelCallListChanged);

            WeakEventManager<ActiveCallAreaViewModel, EventArgs>.RemoveHandler(viewModel,
                                                                               nameof(ActiveCallAreaViewModel.ViewModelClosing), ViewModelClosing);
        }
    }
}
