/*
 * Extends the shared active-call area control with bindable concierge options: two command slots
 * (door-video forwarding toggle, concierge camera toggle) and four boolean flags (send video
 * available, camera available, forwarding available, forwarding active). Each CLR property only
 * wraps GetValue/SetValue, and the control runs no logic of its own, so every value comes from
 * bindings or setters outside it. Flags default to false and commands to null until something sets
 * them.
 */
using System.Windows;
using System.Windows.Input;
using Tallavel.Access.ControlLibrary.Controls;

namespace Tallavel.Access.Concierge.Controls
{
    public class ConciergeActiveCallArea : TallavelActiveCallArea
    {
        /// <summary>
        /// The string passed to Register must match the CLR property name, or XAML bindings to
        /// IsSendVideoAvailable will not resolve.
        /// </summary>
        public static readonly DependencyProperty IsSendVideoAvailableProperty =
            DependencyProperty.Register("IsSendVideoAvailable", typeof(bool), typeof(ConciergeActiveCallArea),
                new PropertyMetadata(false));

        /// <summary>
        /// Commands default to null, so a bound button has nothing to execute until a command is
        /// supplied.
        /// </summary>
        public static readonly DependencyProperty ToggleDoorVideoForwardingCommandProperty =
            DependencyProperty.Register("ToggleDoorVideoForwardingCommand", typeof (ICommand), typeof (ConciergeActiveCallArea),
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty ToggleConciergeCameraCommandProperty =
            DependencyProperty.Register("ToggleConciergeCameraCommand", typeof (ICommand), typeof (ConciergeActiveCallArea),
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty IsConciergeCameraAvailableProperty =
            DependencyProperty.Register("IsConciergeCameraAvailable", typeof (bool), typeof (ConciergeActiveCallArea),
                                        new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsDoorVideoForwardingAvailableProperty =
            DependencyProperty.Register("IsDoorVideoForwardingAvailable", typeof(bool), typeof(ConciergeActiveCallArea),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsDoorVideoForwardingActiveProperty =
            DependencyProperty.Register("IsDoorVideoForwardingActive", typeof(bool), typeof(ConciergeActiveCallArea),
                new PropertyMetadata(false));

        /// <summary>
        /// XAML bindings read and write the dependency property directly, so any logic added to
        /// these wrappers would be bypassed.
        /// </summary>
        public bool IsSendVideoAvailable
        {
            get { return (bool) GetValue(IsSendVideoAvailableProperty); }
            set { SetValue(IsSendVideoAvailableProperty, value); }
        }

        public ICommand ToggleConciergeCameraCommand
        {
            get { return (ICommand) GetValue(ToggleConciergeCameraCommandProperty); }
            set { SetValue(ToggleConciergeCameraCommandProperty, value); }
        }

        public bool IsConciergeCameraAvailable
        {
            get { return (bool) GetValue(IsConciergeCameraAvailableProperty); }
            set { SetValue(IsConciergeCameraAvailableProperty, value); }
        }

        public ICommand ToggleDoorVideoForwardingCommand
        {
            get { return (ICommand) GetValue(ToggleDoorVideoForwardingCommandProperty); }
            set { SetValue(ToggleDoorVideoForwardingCommandProperty, value); }
        }

        public bool IsDoorVideoForwardingAvailable
        {
            get { return (bool) GetValue(IsDoorVideoForwardingAvailableProperty); }
            set { SetValue(IsDoorVideoForwardingAvailableProperty, value); }
        }

        /// <summary>
        /// Only mirrors a state pushed in from outside; nothing in this control ever changes it.
        /// </summary>
        public bool IsDoorVideoForwardingActive
        {
            get { return (bool) GetValue(IsDoorVideoForwardingActiveProperty); }
            set { SetValue(IsDoorVideoForwardingActiveProperty, value); }
        }
    }
}
