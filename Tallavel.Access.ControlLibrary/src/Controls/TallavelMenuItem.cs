using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tallavel.Access.ControlLibrary.Collections;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>
    /// Checkable entry of a navigation or filter menu, drawn as the icon <see cref="IconData"/> (or the element
    /// <see cref="IconPath"/>) with an optional type marker <see cref="TypePath"/> and its content.
    /// Items with the same <see cref="GroupNames"/> (or, without group names, the items of one panel) are
    /// mutually exclusive like radio buttons. <see cref="CheckMode"/> decides whether a click on a checked item
    /// unchecks it. <see cref="IsSelected"/> mirrors the checked state and can preset it from XAML;
    /// <see cref="ShowSelectionHints"/> shows the marker of the checked item.
    /// </summary>
    public class TallavelMenuItem : RadioButton
    {
        public static readonly DependencyProperty IconDataProperty =
            DependencyProperty.Register(nameof(IconData), typeof(Geometry), typeof(TallavelMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty IconPathProperty =
            DependencyProperty.Register(nameof(IconPath), typeof(object), typeof(TallavelMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty TypePathProperty =
            DependencyProperty.Register(nameof(TypePath), typeof(object), typeof(TallavelMenuItem), new PropertyMetadata(null));

        public static readonly DependencyProperty CheckModeProperty =
            DependencyProperty.Register(nameof(CheckMode), typeof(TallavelMenuItemCheckMode), typeof(TallavelMenuItem),
                new PropertyMetadata(TallavelMenuItemCheckMode.CheckedOnly));

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(nameof(IsSelected), typeof(bool), typeof(TallavelMenuItem),
                new PropertyMetadata(false,
                    (d, e) => ((TallavelMenuItem)d).IsChecked = (bool)e.NewValue));

        public static readonly DependencyProperty ShowSelectionHintsProperty =
            DependencyProperty.Register(nameof(ShowSelectionHints), typeof(bool), typeof(TallavelMenuItem), new PropertyMetadata(true));

        static TallavelMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelMenuItem), new FrameworkPropertyMetadata(typeof(TallavelMenuItem)));
        }

        public Geometry IconData
        {
            get => (Geometry)GetValue(IconDataProperty);
            set => SetValue(IconDataProperty, value);
        }

        public object IconPath
        {
            get => GetValue(IconPathProperty);
            set => SetValue(IconPathProperty, value);
        }

        public object TypePath
        {
            get => GetValue(TypePathProperty);
            set => SetValue(TypePathProperty, value);
        }

        public TallavelMenuItemCheckMode CheckMode
        {
            get => (TallavelMenuItemCheckMode)GetValue(CheckModeProperty);
            set => SetValue(CheckModeProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        public bool ShowSelectionHints
        {
            get => (bool)GetValue(ShowSelectionHintsProperty);
            set => SetValue(ShowSelectionHintsProperty, value);
        }

        public GroupNameCollection GroupNames { get; } = new GroupNameCollection();

        protected override void OnInitialized(EventArgs e)
        {
            // The group names are known once XAML has filled them; items with the same names form one group.
            if (GroupNames.Count > 0 && string.IsNullOrEmpty(GroupName))
            {
                GroupName = string.Join("|", GroupNames);
            }

            base.OnInitialized(e);
        }

        protected override void OnToggle()
        {
            if (CheckMode == TallavelMenuItemCheckMode.Checked)
            {
                IsChecked = IsChecked != true;
                return;
            }

            base.OnToggle();
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            IsSelected = true;
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            IsSelected = false;
            base.OnUnchecked(e);
        }
    }
}
