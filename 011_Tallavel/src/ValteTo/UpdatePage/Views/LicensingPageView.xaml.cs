/*
 * Code-behind for the licensing page view; the constructor does nothing beyond building the
 * element tree from its markup.
 */
using Tallavel.Access.Utilities;

using Tallavel.Access.Commons.UpdatePage.ViewModels;


namespace ValteTo.UpdatePage.Views
{
    /// <summary>
    /// Interaction logic for LicensingPageView.xaml
    /// </summary>
    public partial class LicensingPageView
    {
        #region Constructor (1x)

        public LicensingPageView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
