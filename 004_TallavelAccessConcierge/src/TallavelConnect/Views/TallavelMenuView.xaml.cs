/*
 * Code-behind for the menu view; it only loads the XAML-declared content.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Concierge.TallavelConnect.Views
{
	public partial class TallavelMenuView : UserControl
	{
		public TallavelMenuView()
		{
			this.InitializeComponent();
		}
	}
}
