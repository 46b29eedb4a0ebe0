using System.Windows;
using System.Windows.Controls;

namespace Tallavel.Access.Commons.Settings.Views
{
	/// <summary>
	/// Interaction logic for SettingsGeneralView.xaml
	/// </summary>
	public partial class SettingsGeneralView : UserControl
	{
		public SettingsGeneralView()
		{
			// Builds the XAML so the named settings controls exist.
			InitializeComponent();
		}
	}
}
