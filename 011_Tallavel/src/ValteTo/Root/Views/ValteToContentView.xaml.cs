using System.Windows.Controls;

namespace ValteTo.Root.Views
{
    /// <summary>
    /// View of the <see cref="ViewModels.ValteToContentViewModel"/>, the page shown after log-on.
    /// </summary>
    public partial class ValteToContentView : UserControl
    {
        public ValteToContentView()
        {
            this.InitializeComponent();
        }
    }
}
