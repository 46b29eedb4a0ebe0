/*
 * Code-behind for the about page view; its constructor only builds the element tree from the
 * markup.
 */
using Tallavel.Access.Utilities;

using Tallavel.Access.Commons.UpdatePage.ViewModels;


namespace ValteTo.UpdatePage.Views
{
    /// <summary>
    /// Interaction logic for AboutPageView.xaml
    /// </summary>
    public partial class AboutPageView
    {
        #region Constructor (1x)

        public AboutPageView()
        {
            this.InitializeComponent();
        }

        #endregion
    }
}
