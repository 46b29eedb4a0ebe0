/*
 * Code-behind for the settings page view; its constructor only calls InitializeComponent to build
 * the control tree declared in the XAML.
 */
using Tallavel.Access.ControlLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace Tallavel.Access.Commons.Settings.Views
{
	/// <summary>
	/// Interaction logic for SettingsPageView.xaml
	/// </summary>
	public partial class SettingsPageView : UserControl
	{
		public SettingsPageView()
		{
			InitializeComponent();
		}
	}
}
