/*
 * Code-behind for the connect view; it only builds the XAML-declared layout.
 */
using System.Windows.Controls;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
	public partial class TallavelConnectView : UserControl
	{
		public TallavelConnectView()
		{
			this.InitializeComponent();
		}
	}
}
