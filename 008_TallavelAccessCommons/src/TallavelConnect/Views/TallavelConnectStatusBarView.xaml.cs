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

		/// <summary>
		/// The entries act as commands (away/online, forwarding, log off, help, about, licence): the selection is
		/// cleared once the list closes, so the same entry can be chosen again.
		/// </summary>
		private void ComboBox_OnDropDownClosed(object sender, System.EventArgs e)
		{
			((ComboBox)sender).SelectedItem = null;
		}
	}
}
