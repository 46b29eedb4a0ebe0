/*
 * Code-behind whose constructor only loads this control's XAML-defined content and does nothing
 * else.
 */
using System.Windows.Controls;

namespace ValteTo.SystemFunctions.Views
{
    public partial class SystemFunctionsTheDoorsView : UserControl
    {
        public SystemFunctionsTheDoorsView()
        {
            this.InitializeComponent();
        }
    }
}
