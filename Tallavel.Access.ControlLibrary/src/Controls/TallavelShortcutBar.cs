using System.Windows;
using System.Windows.Controls;
using Tallavel.Access.ControlLibrary.Views;

namespace Tallavel.Access.ControlLibrary.Controls
{
    /// <summary>Bar of shortcuts (missed calls, voice mails); each item is shown by a <see cref="ShortcutView"/>.</summary>
    public class TallavelShortcutBar : ItemsControl
    {
        static TallavelShortcutBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TallavelShortcutBar), new FrameworkPropertyMetadata(typeof(TallavelShortcutBar)));
        }

        protected override DependencyObject GetContainerForItemOverride() => new ShortcutView();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is ShortcutView;
    }
}
