using System.Windows.Controls;

namespace Tallavel.Access.Commons.TallavelConnect.Views
{
	public partial class TallavelConnectStatusBarView : UserControl
	{
		/// <summary>
		/// InitializeComponent builds the XAML tree; named controls are null until it runs.
		/// </summary>
		public TallavelConnectStatusBarView()
		{
			this.InitializeComponent();
		}
	}
}
