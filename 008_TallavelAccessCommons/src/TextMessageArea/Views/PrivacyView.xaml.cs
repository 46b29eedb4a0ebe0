/*
 * Code-behind for the text message area user control. Its constructor only loads the control's
 * XAML through InitializeComponent.
 */
namespace Tallavel.Access.Commons.TextMessageArea.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using Tallavel.Access.Commons.TextMessageArea.ViewModels;

    public partial class TextMessageAreaView : UserControl
    {
        public TextMessageAreaView()
        {
            this.InitializeComponent();
        }
    }
}
