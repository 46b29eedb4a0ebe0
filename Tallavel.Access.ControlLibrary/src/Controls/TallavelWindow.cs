using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using Tallavel.Access.ControlLibrary.Other;
using Tallavel.Access.ControlLibrary.Windows;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>
    /// Main window of the clients. It carries the shown <see cref="ClientView"/> and <see cref="ClientMode"/>,
    /// asks before closing (<see cref="DoClose"/> shows the confirmation <see cref="CheckForClose"/> first; a
    /// second close or its confirm button closes, <see cref="ForceClose"/> closes without asking), and offers
    /// hooks around minimising and for saving and restoring its position and size.
    /// </summary>
    [TemplatePart(Name = "PART_ConfirmClose", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_CancelClose", Type = typeof(ButtonBase))]
    public class TallavelWindow : Window
    {
        public static readonly DependencyProperty ClientViewProperty =
            DependencyProperty.Register(nameof(ClientView), typeof(ClientView), typeof(TallavelWindow),
                new PropertyMetadata(ClientView.MainWindow, (d, e) => ((TallavelWindow)d).OnClientViewPropertyChanged((ClientView)e.OldValue)));

        public static readonly DependencyProperty ClientModeProperty =
            DependencyProperty.Register(nameof(ClientMode), typeof(ClientMode), typeof(TallavelWindow), new PropertyMetadata(ClientMode.Default));

        public static readonly DependencyProperty CheckForCloseProperty =
            DependencyProperty.Register(nameof(CheckForClose), typeof(Visibility), typeof(TallavelWindow), new PropertyMetadata(Visibility.Collapsed));

        private bool forceClose_;
        private WindowBounds? savedBounds_;
        private Size? sizeBeforeWidget_;

        static TallavelWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelWindow), new FrameworkPropertyMetadata(typeof(TallavelWindow)));
        }

        /// <summary>The view the window shows; derived windows react in <see cref="OnClientViewChanged"/>.</summary>
        public virtual ClientView ClientView
        {
            get => (ClientView)GetValue(ClientViewProperty);
            set
            {
                SetValue(ClientViewProperty, value);
                OnClientViewChanged();
            }
        }

        public ClientMode ClientMode
        {
            get => (ClientMode)GetValue(ClientModeProperty);
            set => SetValue(ClientModeProperty, value);
        }

        /// <summary>Visibility of the close confirmation over the window content.</summary>
        public Visibility CheckForClose
        {
            get => (Visibility)GetValue(CheckForCloseProperty);
            set => SetValue(CheckForCloseProperty, value);
        }

        /// <summary>The view that was shown when the window was last minimised.</summary>
        public ClientView CurrentClientViewBeforeMinimize { get; set; }

        /// <summary>Whether the window was brought up by an incoming call.</summary>
        public bool IsWindowPopupFromCall { get; set; }

        /// <summary>Shows or hides the taskbar entry; called with true when the window is restored.</summary>
        public Action<bool> SetShowInTaskBar { get; set; }

        /// <summary>Style for the phone/native views of the softphone (null: the default style).</summary>
        public Style PhoneStyle { get; set; }

        /// <summary>Style for the widget view of the softphone (null: the default style).</summary>
        public Style WidgetStyle { get; set; }

        /// <summary>
        /// Closes the window without asking. The confirmation stays shown during the close, so an override of
        /// <see cref="OnClosing"/> that reads it takes the close as confirmed.
        /// </summary>
        public void ForceClose()
        {
            forceClose_ = true;
            Close();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_ConfirmClose") is ButtonBase confirm)
            {
                confirm.Click += (sender, args) => ForceClose();
            }

            if (GetTemplateChild("PART_CancelClose") is ButtonBase cancel)
            {
                cancel.Click += (sender, args) => CheckForClose = Visibility.Collapsed;
            }
        }

        /// <summary>Called before the window reports itself minimised.</summary>
        public virtual void PreActionsWindowMinimized()
        {
            CurrentClientViewBeforeMinimize = ClientView;
        }

        /// <summary>Called after the window has been minimised: an open close confirmation is dropped.</summary>
        public virtual void PostActionsWindowMinimized()
        {
            CheckForClose = Visibility.Collapsed;
        }

        /// <summary>
        /// Whether a close may go on: true after <see cref="ForceClose"/> or when the confirmation is already shown
        /// (the second close confirms); otherwise the confirmation is shown and false returned.
        /// </summary>
        protected bool DoClose()
        {
            if (forceClose_ || CheckForClose == Visibility.Visible)
            {
                return true;
            }

            CheckForClose = Visibility.Visible;
            return false;
        }

        /// <summary>Called after <see cref="ClientView"/> has been set.</summary>
        protected virtual void OnClientViewChanged()
        {
        }

        /// <summary>Sets the size limits for the current view; called whenever the view changes.</summary>
        protected virtual void PrepareSize()
        {
        }

        /// <summary>
        /// Entering the widget keeps the size of a window already shown, before the limits pinned for the widget
        /// shrink it. Leaving the widget drops those limits, so the main view has its own again, and gives the
        /// window back that size (its position stays with the windows' own location handling); then
        /// <see cref="PrepareSize"/> sets the limits of the new view.
        /// </summary>
        private void OnClientViewPropertyChanged(ClientView oldView)
        {
            if (ClientView == ClientView.Widget)
            {
                sizeBeforeWidget_ = IsLoaded ? new Size(ActualWidth, ActualHeight) : null;
            }
            else if (oldView == ClientView.Widget)
            {
                ClearValue(MinWidthProperty);
                ClearValue(MinHeightProperty);
                ClearValue(MaxWidthProperty);
                ClearValue(MaxHeightProperty);

                if (sizeBeforeWidget_ is Size size)
                {
                    Width = size.Width;
                    Height = size.Height;
                }
            }

            PrepareSize();
        }

        protected virtual void SavePosition()
        {
            savedBounds_ = new WindowBounds(Left, Top, savedBounds_?.Width ?? ActualWidth, savedBounds_?.Height ?? ActualHeight);
        }

        protected void SaveSize()
        {
            savedBounds_ = new WindowBounds(savedBounds_?.Left ?? Left, savedBounds_?.Top ?? Top, ActualWidth, ActualHeight);
        }

        /// <summary>Moves the window back to the saved position and size.</summary>
        protected virtual void RestorePosition()
        {
            if (savedBounds_ is not WindowBounds bounds)
            {
                return;
            }

            Left = bounds.Left;
            Top = bounds.Top;
            Width = bounds.Width;
            Height = bounds.Height;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            var minimized = WindowState == WindowState.Minimized;
            if (minimized)
            {
                PreActionsWindowMinimized();
            }
            else
            {
                SetShowInTaskBar?.Invoke(true);
            }

            base.OnStateChanged(e);

            if (minimized)
            {
                PostActionsWindowMinimized();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                CheckForClose = Visibility.Collapsed;
            }
        }
    }
}
